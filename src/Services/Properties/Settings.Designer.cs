// Settings gerado pelo Visual Studio (Properties/Settings.settings) do projeto dos proxies: as URLs dos serviços
// DrateVioVirtual (v1) e SolriRa, lidas da seção applicationSettings do App.config (Services.Properties.Settings).
namespace Services.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/DrateVio/EDIWS/DrateVioVirtual.asmx")]
        public string Services_WS_Drateviovirtual_DrateVioVirtual {
            get {
                return ((string)(this["Services_WS_Drateviovirtual_DrateVioVirtual"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/DrateVio/EDIWS/SolriRa.asmx")]
        public string Services_WS_SolriRa_SolriRa {
            get {
                return ((string)(this["Services_WS_SolriRa_SolriRa"]));
            }
        }
    }
}

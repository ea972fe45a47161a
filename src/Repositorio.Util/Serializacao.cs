using System.Xml;
using System.Xml.Serialization;

namespace Repositorio.Util
{
    public static class Serializacao
    {
        /// <summary>Objeto em XML (XmlSerializer); pNamespace é o namespace padrão dos elementos.</summary>
        public static XmlDocument Serialize(object pObjeto, string pNamespace = null)
        {
            XmlDocument documento = new XmlDocument();
            using (XmlWriter escritor = documento.CreateNavigator().AppendChild())
                new XmlSerializer(pObjeto.GetType(), pNamespace).Serialize(escritor, pObjeto);
            return documento;
        }
    }
}

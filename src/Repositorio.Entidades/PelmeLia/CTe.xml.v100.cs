/*
 * Maps the distDFeInt request and the retDistDFeInt reply to classes for XmlSerializer. A caller
 * fills distDFeInt with environment, UF code, CNPJ and last NSU, then calls Serialize; the reply
 * text goes through retDistDFeInt.Deserialize, whose loteDistDFeInt holds the docZip entries. Both
 * directions go through the NFe Leiaute helpers, given the CT-e namespace.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Leiaute = Repositorio.Entidades.PelmeLia.NFe.xml.v100.Leiaute;

// Leiaute público da distribuição de DF-e de interesse do CT-e (distDFeInt / retDistDFeInt, namespace do portal fiscal),
// só com os membros que o serviço usa.
namespace Repositorio.Entidades.PelmeLia.CTe.xml.v100
{
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class distDFeInt
    {
        public TAmb tpAmb { get; set; }
        public TCodUfIBGE cUFAutor { get; set; }
        /// <summary>CNPJ do interessado.</summary>
        [XmlElement("CNPJ")]
        public string Item { get; set; }
        /// <summary>
        /// Declared as object, but the only type the attribute names is distDFeIntDistNSU, written
        /// as distNSU; that is the single choice this class can express.
        /// </summary>
        [XmlElement("distNSU", typeof(distDFeIntDistNSU))]
        public object Item1 { get; set; }
        [XmlAttribute]
        public TVerDistDFe versao { get; set; }

        /// <summary>
        /// Returns the request as text through Leiaute.Serializar with the CT-e namespace; declared
        /// virtual, so a derived class may replace it.
        /// </summary>
        public virtual string Serialize()
        {
            return Leiaute.Serializar(this, "http://www.portalfiscal.inf.br/cte");
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class distDFeIntDistNSU
    {
        public string ultNSU { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class retDistDFeInt
    {
        /// <summary>
        /// cStat, ultNSU and maxNSU stay strings, so they keep the exact text received, leading
        /// zeros included; convert them before comparing NSUs numerically.
        /// </summary>
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string ultNSU { get; set; }
        public string maxNSU { get; set; }
        public retDistDFeIntLoteDistDFeInt loteDistDFeInt { get; set; }

        public static retDistDFeInt Deserialize(string pXml)
        {
            return Leiaute.Deserializar<retDistDFeInt>(pXml);
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class retDistDFeIntLoteDistDFeInt
    {
        [XmlElement("docZip")]
        public retDistDFeIntLoteDistDFeIntDocZip[] docZip { get; set; }
    }

    /// <summary>Documento compactado (gzip), com o seu NSU e o nome do seu schema.</summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class retDistDFeIntLoteDistDFeIntDocZip
    {
        [XmlAttribute]
        public string NSU { get; set; }
        [XmlAttribute]
        public string schema { get; set; }
        /// <summary>
        /// The element text is base64-decoded into Value; the resulting bytes are still gzip data
        /// and must be decompressed before use.
        /// </summary>
        [XmlText(DataType = "base64Binary")]
        public byte[] Value { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TVerDistDFe
    {
        [XmlEnum("1.00")]
        Item100,
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TAmb
    {
        /// <summary>Produção.</summary>
        [XmlEnum("1")]
        Item1,
        /// <summary>Homologação.</summary>
        [XmlEnum("2")]
        Item2,
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public enum TCodUfIBGE
    {
        /// <summary>
        /// Each ItemNN member reads and writes as the string "NN"; a code missing from this list
        /// makes deserialization fail.
        /// </summary>
        [XmlEnum("11")] Item11, [XmlEnum("12")] Item12, [XmlEnum("13")] Item13, [XmlEnum("14")] Item14, [XmlEnum("15")] Item15,
        [XmlEnum("16")] Item16, [XmlEnum("17")] Item17, [XmlEnum("21")] Item21, [XmlEnum("22")] Item22, [XmlEnum("23")] Item23,
        [XmlEnum("24")] Item24, [XmlEnum("25")] Item25, [XmlEnum("26")] Item26, [XmlEnum("27")] Item27, [XmlEnum("28")] Item28,
        [XmlEnum("29")] Item29, [XmlEnum("31")] Item31, [XmlEnum("32")] Item32, [XmlEnum("33")] Item33, [XmlEnum("35")] Item35,
        [XmlEnum("41")] Item41, [XmlEnum("42")] Item42, [XmlEnum("43")] Item43, [XmlEnum("50")] Item50, [XmlEnum("51")] Item51,
        [XmlEnum("52")] Item52, [XmlEnum("53")] Item53,
    }
}

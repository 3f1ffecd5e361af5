using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Epub.OPF
{
    // The OPF 2.0 package elements (http://www.idpf.org/2007/opf) that the generated package
    // reader builds; each element adds its attributes to the content type it is declared with.

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    [XmlRoot(Namespace = "http://www.idpf.org/2007/opf", IsNullable = false)]
    public class package : OPF20packagecontent
    {
        [XmlAttribute]
        public packageVersion version { get; set; }

        [XmlAttribute("unique-identifier")]
        public string uid { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class metadata : OPF20metadatacontent
    {
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class manifest : OPF20manifestcontent
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class spine : OPF20spinecontent
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        /// <summary>Manifest id of the NCX.</summary>
        [XmlAttribute(DataType = "IDREF")]
        public string toc { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class guide : OPF20guidecontent
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class tours : OPF20tourscontent
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class tour : OPF20tourcontent
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        [XmlAttribute]
        public string title { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class itemref
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        /// <summary>Manifest id of the spine item.</summary>
        [XmlAttribute(DataType = "IDREF")]
        public string idref { get; set; }

        [XmlAttribute]
        public itemrefLinear linear { get; set; }

        [XmlIgnore]
        public bool linearSpecified { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class reference
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        /// <summary>Guide type: cover, toc, text...</summary>
        [XmlAttribute]
        public string type { get; set; }

        [XmlAttribute]
        public string title { get; set; }

        [XmlAttribute]
        public string href { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class site
    {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }

        [XmlAttribute]
        public string title { get; set; }

        [XmlAttribute]
        public string href { get; set; }
    }

    // The Dublin Core and extension metadata elements a metadata block may hold; the package
    // reader keeps them as they are.

    [XmlType(Namespace = "http://www.idpf.org/2007/opf")] public class dcmetadata : OPF20dcmetadatacontent1 { }
    [XmlType(Namespace = "http://www.idpf.org/2007/opf")] public class xmetadata : OPF20xmetadatacontent { }
    [XmlType(Namespace = "http://www.idpf.org/2007/opf")] public class meta { [XmlAttribute] public string name { get; set; } [XmlAttribute] public string content { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class title { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class identifier { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class language { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentContributor { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentCoverage { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentCreator { [XmlAttribute(Namespace = "http://www.idpf.org/2007/opf")] public string role { get; set; } [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentDate { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentDescription { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentFormat { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentPublisher { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentRelation { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentRights { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentSource { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentSubject { [XmlText] public string[] Text { get; set; } }
    [XmlType(Namespace = "http://purl.org/dc/elements/1.1/")] public class OPF20dcmetadatacontentType { [XmlText] public string[] Text { get; set; } }
}

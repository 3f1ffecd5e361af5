namespace Ralmetra.Core.Utils.Epub.OPF {
    using System.Xml.Serialization;

    // The OPF 2.0 element classes that the OPF20*content classes hold, in the form of item.cs.

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.idpf.org/2007/opf")]
    public class itemref {
        [XmlAttributeAttribute(DataType="ID")]
        public string id { get; set; }

        [XmlAttributeAttribute(DataType="IDREF")]
        public string idref { get; set; }

        [XmlAttributeAttribute()]
        public itemrefLinear linear { get; set; }

        [XmlIgnoreAttribute()]
        public bool linearSpecified { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.idpf.org/2007/opf")]
    public class reference {
        [XmlAttributeAttribute(DataType="ID")]
        public string id { get; set; }

        [XmlAttributeAttribute()]
        public string type { get; set; }

        [XmlAttributeAttribute()]
        public string title { get; set; }

        [XmlAttributeAttribute()]
        public string href { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.idpf.org/2007/opf")]
    public class site {
        [XmlAttributeAttribute(DataType="ID")]
        public string id { get; set; }

        [XmlAttributeAttribute()]
        public string title { get; set; }

        [XmlAttributeAttribute()]
        public string href { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.idpf.org/2007/opf")]
    public class tour {
        [XmlAttributeAttribute(DataType="ID")]
        public string id { get; set; }

        [XmlAttributeAttribute()]
        public string title { get; set; }

        [XmlElementAttribute("site")]
        public site[] site { get; set; }
    }
}

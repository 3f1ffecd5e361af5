namespace Ralmetra.Core.Documents.Epub.OPF {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.metadata-content", Namespace="http://purl.org/dc/terms/")]
    public partial class OPF20metadatacontent {
        
        private object[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("DC.optional-metadata-element", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("contributor", typeof(OPF20dcmetadatacontentContributor))]
        [System.Xml.Serialization.XmlElementAttribute("coverage", typeof(OPF20dcmetadatacontentCoverage))]
        [System.Xml.Serialization.XmlElementAttribute("creator", typeof(OPF20dcmetadatacontentCreator))]
        [System.Xml.Serialization.XmlElementAttribute("date", typeof(OPF20dcmetadatacontentDate))]
        [System.Xml.Serialization.XmlElementAttribute("description", typeof(OPF20dcmetadatacontentDescription))]
        [System.Xml.Serialization.XmlElementAttribute("format", typeof(OPF20dcmetadatacontentFormat))]
        [System.Xml.Serialization.XmlElementAttribute("dc-metadata", typeof(dcmetadata), Namespace="http://www.idpf.org/2007/opf")]
        [System.Xml.Serialization.XmlElementAttribute("identifier", typeof(identifier))]
        [System.Xml.Serialization.XmlElementAttribute("language", typeof(language))]
        [System.Xml.Serialization.XmlElementAttribute("meta", typeof(meta), Namespace="http://www.idpf.org/2007/opf")]
        [System.Xml.Serialization.XmlElementAttribute("x-metadata", typeof(xmetadata), Namespace="http://www.idpf.org/2007/opf")]
        [System.Xml.Serialization.XmlElementAttribute("publisher", typeof(OPF20dcmetadatacontentPublisher))]
        [System.Xml.Serialization.XmlElementAttribute("relation", typeof(OPF20dcmetadatacontentRelation))]
        [System.Xml.Serialization.XmlElementAttribute("rights", typeof(OPF20dcmetadatacontentRights))]
        [System.Xml.Serialization.XmlElementAttribute("source", typeof(OPF20dcmetadatacontentSource))]
        [System.Xml.Serialization.XmlElementAttribute("subject", typeof(OPF20dcmetadatacontentSubject))]
        [System.Xml.Serialization.XmlElementAttribute("title", typeof(title))]
        [System.Xml.Serialization.XmlElementAttribute("type", typeof(OPF20dcmetadatacontentType))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.dc-metadata-content", Namespace="http://purl.org/dc/terms/")]
    public partial class OPF20dcmetadatacontent1 {
        
        private object[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DC.optional-metadata-element", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("contributor", typeof(OPF20dcmetadatacontentContributor))]
        [System.Xml.Serialization.XmlElementAttribute("coverage", typeof(OPF20dcmetadatacontentCoverage))]
        [System.Xml.Serialization.XmlElementAttribute("creator", typeof(OPF20dcmetadatacontentCreator))]
        [System.Xml.Serialization.XmlElementAttribute("date", typeof(OPF20dcmetadatacontentDate))]
        [System.Xml.Serialization.XmlElementAttribute("description", typeof(OPF20dcmetadatacontentDescription))]
        [System.Xml.Serialization.XmlElementAttribute("format", typeof(OPF20dcmetadatacontentFormat))]
        [System.Xml.Serialization.XmlElementAttribute("identifier", typeof(identifier))]
        [System.Xml.Serialization.XmlElementAttribute("language", typeof(language))]
        [System.Xml.Serialization.XmlElementAttribute("publisher", typeof(OPF20dcmetadatacontentPublisher))]
        [System.Xml.Serialization.XmlElementAttribute("relation", typeof(OPF20dcmetadatacontentRelation))]
        [System.Xml.Serialization.XmlElementAttribute("rights", typeof(OPF20dcmetadatacontentRights))]
        [System.Xml.Serialization.XmlElementAttribute("source", typeof(OPF20dcmetadatacontentSource))]
        [System.Xml.Serialization.XmlElementAttribute("subject", typeof(OPF20dcmetadatacontentSubject))]
        [System.Xml.Serialization.XmlElementAttribute("title", typeof(title))]
        [System.Xml.Serialization.XmlElementAttribute("type", typeof(OPF20dcmetadatacontentType))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.x-metadata-content", Namespace="http://purl.org/dc/terms/")]
    public partial class OPF20xmetadatacontent {
        
        private object[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("meta", typeof(meta), Namespace="http://www.idpf.org/2007/opf")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}

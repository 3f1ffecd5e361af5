namespace Ralmetra.Core.Utils.Epub.OPF {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.guide-content", Namespace="http://purl.org/dc/terms/")]
    public class OPF20guidecontent {
        
        private reference[] referenceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("reference", Namespace="http://www.idpf.org/2007/opf")]
        public reference[] reference {
            get {
                return this.referenceField;
            }
            set {
                this.referenceField = value;
            }
        }
    }
}

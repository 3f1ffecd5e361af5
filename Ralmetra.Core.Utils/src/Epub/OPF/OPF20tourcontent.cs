namespace Ralmetra.Core.Utils.Epub.OPF {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.tour-content", Namespace="http://purl.org/dc/terms/")]
    public class OPF20tourcontent {
        
        private site[] siteField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("site", Namespace="http://www.idpf.org/2007/opf")]
        public site[] site {
            get {
                return this.siteField;
            }
            set {
                this.siteField = value;
            }
        }
    }
}

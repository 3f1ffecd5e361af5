namespace Ralmetra.Core.Utils.Epub.OPF {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.tours-content", Namespace="http://purl.org/dc/terms/")]
    public class OPF20tourscontent {
        
        private tour[] tourField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("tour", Namespace="http://www.idpf.org/2007/opf")]
        public tour[] tour {
            get {
                return this.tourField;
            }
            set {
                this.tourField = value;
            }
        }
    }
}

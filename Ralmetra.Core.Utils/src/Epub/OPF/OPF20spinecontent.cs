namespace Ralmetra.Core.Utils.Epub.OPF {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.spine-content", Namespace="http://purl.org/dc/terms/")]
    public class OPF20spinecontent {
        
        private itemref[] itemrefField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("itemref", Namespace="http://www.idpf.org/2007/opf")]
        public itemref[] itemref {
            get {
                return this.itemrefField;
            }
            set {
                this.itemrefField = value;
            }
        }
    }
}

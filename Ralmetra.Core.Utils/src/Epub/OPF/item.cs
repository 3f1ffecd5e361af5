namespace Ralmetra.Core.Utils.Epub.OPF {
    using System;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.idpf.org/2007/opf")]
    public class item {
        
        private string idField;
        
        private string hrefField;
        
        private string mediatypeField;
        
        private string fallbackField;
        
        private string fallbackstyleField;
        
        private string requirednamespaceField;
        
        private string requiredmodulesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string href {
            get {
                return this.hrefField;
            }
            set {
                this.hrefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("media-type")]
        public string mediatype {
            get {
                return this.mediatypeField;
            }
            set {
                this.mediatypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="IDREF")]
        public string fallback {
            get {
                return this.fallbackField;
            }
            set {
                this.fallbackField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("fallback-style", DataType="IDREF")]
        public string fallbackstyle {
            get {
                return this.fallbackstyleField;
            }
            set {
                this.fallbackstyleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("required-namespace")]
        public string requirednamespace {
            get {
                return this.requirednamespaceField;
            }
            set {
                this.requirednamespaceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("required-modules")]
        public string requiredmodules {
            get {
                return this.requiredmodulesField;
            }
            set {
                this.requiredmodulesField = value;
            }
        }
    }
}

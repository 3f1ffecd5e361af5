namespace Ralmetra.Core.Utils.Epub.OPF {
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;



    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="OPF20.manifest-content", Namespace="http://purl.org/dc/terms/")]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public class OPF20manifestcontent {
        
        private item[] itemField;

        private Dictionary<string, item> itemsDict;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("item", Namespace="http://www.idpf.org/2007/opf")]
        public item[] Items {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
                itemsDict = new Dictionary<string, item>();
                foreach (item it in itemField) {
                    if (it != null) {
                        if (!itemsDict.ContainsKey(it.id))
                            itemsDict.Add(it.id, it);
                    }
                }
            }
        }
    }
}

/*
 * Writes a Container back out as a container document in the OASIS container namespace.
 * WriteRoot_Container starts the document and writes the root element, WriteObject_Container wraps
 * the root files in a rootfiles element, and WriteObject_RootFile puts each path in an unqualified
 * full-path attribute. It uses the same names GeneratedReader accepts, so written output reads
 * back with the same structure.
 */
namespace Ralmetra.Core.Documents.Serializers.Container {
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using System.Reflection;
    using Ralmetra.Core.Documents.Epub;
    
    
    public class GeneratedWriter : XmlSerializationWriter {
        
        private const string xmlNamespace = "http://www.w3.org/2000/xmlns/";
        
        private static readonly System.Reflection.MethodInfo toBinHexStringMethod = typeof(System.Xml.XmlConvert).GetMethod("ToBinHexString", (System.Reflection.BindingFlags.NonPublic | 
                        System.Reflection.BindingFlags.Static), null, new System.Type[] {
                    typeof(byte[])}, null);
        
        /// <summary>
        /// Calls the non-public XmlConvert.ToBinHexString through reflection; null input returns
        /// null.
        /// </summary>
        private static string ToBinHexString(byte[] input) {
            if ((input != null)) {
                return ((string)(toBinHexStringMethod.Invoke(null, new object[] {
                                input})));
            }
            return null;
        }
        
        public void WriteRoot_Container(object o) {
            this.WriteStartDocument();
            Container ob;
            ob = ((Container)(o));
            this.TopLevelElement();
            // isNullable is true, so a null container is written as a nil-marked element instead
            // of being dropped.
            this.WriteObject_Container(ob, "container", "urn:oasis:names:tc:opendocument:xmlns:container", true, false, true);
        }
        
        private void WriteObject_Container(Container ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((ob == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            // The type test is exact, so an object of a subclass of Container makes serialization
            // throw.
            if ((ob.GetType() != typeof(Container))) {
                throw this.CreateUnknownTypeException(((object)(ob)));
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ((object)(ob)));
            }
            if (needType) {
                this.WriteXsiType("Container", "urn:oasis:names:tc:opendocument:xmlns:container");
            }
            // A null RootFiles array omits the rootfiles element, while an empty array writes it
            // with no children.
            if ((ob.RootFiles != null)) {
                this.WriteStartElement("rootfiles", "urn:oasis:names:tc:opendocument:xmlns:container", ((object)(ob.RootFiles)));
                for (int ia = 0; (ia < ob.RootFiles.Length); ia = (ia + 1)) {
                    // Entries are written with isNullable false, so a null entry in the array
                    // writes nothing.
                    this.WriteObject_RootFile(ob.RootFiles[ia], "rootfile", "urn:oasis:names:tc:opendocument:xmlns:container", false, false, true);
                }
                this.WriteEndElement(((object)(ob.RootFiles)));
            }
            if (writeWrappingElem) {
                this.WriteEndElement(((object)(ob)));
            }
        }
        
        private void WriteObject_RootFile(RootFile ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((ob == null)) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(RootFile))) {
                throw this.CreateUnknownTypeException(((object)(ob)));
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ((object)(ob)));
            }
            if (needType) {
                this.WriteXsiType("RootFile", "urn:oasis:names:tc:opendocument:xmlns:container");
            }
            // The empty namespace keeps full-path unqualified, matching the check in the reader.
            this.WriteAttribute("full-path", "", ob.FullPath);
            if (writeWrappingElem) {
                this.WriteEndElement(((object)(ob)));
            }
        }
        
        /// <summary>
        /// No callbacks are registered, since every element is written by the methods above.
        /// </summary>
        protected override void InitCallbacks() {
        }
    }
}

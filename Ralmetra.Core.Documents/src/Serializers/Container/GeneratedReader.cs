/*
 * Reads an EPUB container document by walking the XmlReader directly. The root must be a container
 * element in the OASIS container namespace; its first rootfiles child supplies an array of
 * RootFile objects, each taking its path from an unqualified full-path attribute.
 * ReadRoot_Container checks the root and hands off to ReadObject_Container, which calls
 * ReadObject_RootFile for each rootfile element. Anything not recognised, including attributes,
 * other elements and text, goes to UnknownNode so the reader moves on instead of failing.
 */
namespace Ralmetra.Core.Documents.Serializers.Container {
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using System.Reflection;
    using Ralmetra.Core.Documents.Epub;
    
    
    public class GeneratedReader : XmlSerializationReader {
        
        private static readonly System.Reflection.MethodInfo fromBinHexStringMethod = typeof(System.Xml.XmlConvert).GetMethod("FromBinHexString", (System.Reflection.BindingFlags.NonPublic | 
                        System.Reflection.BindingFlags.Static), null, new System.Type[] {
                    typeof(string)}, null);
        
        /// <summary>
        /// Calls the non-public XmlConvert.FromBinHexString found through reflection; null input
        /// returns null without making the call.
        /// </summary>
        private static byte[] FromBinHexString(string input) {
            if ((input != null)) {
                return ((byte[])(fromBinHexStringMethod.Invoke(null, new object[] {
                                input})));
            }
            return null;
        }
        
        public object ReadRoot_Container() {
            // MoveToContent skips the declaration, comments and whitespace, so the name check sees
            // the first element.
            this.Reader.MoveToContent();
            if (((this.Reader.LocalName != "container") 
                        || (this.Reader.NamespaceURI != "urn:oasis:names:tc:opendocument:xmlns:container"))) {
                throw this.CreateUnknownNodeException();
            }
            // Passing isNullable true lets an xsi:nil root produce a null Container.
            return this.ReadObject_Container(true, true);
        }
        
        public Container ReadObject_Container(bool isNullable, bool checkType) {
            Container o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                // An xsi:type attribute is optional, but when present it must name Container in
                // the container namespace, or reading stops with an exception.
                System.Xml.XmlQualifiedName xsiType = this.GetXsiType();
                if ((xsiType != null)) {
                    if (((xsiType.Name != "Container") 
                                || (xsiType.Namespace != "urn:oasis:names:tc:opendocument:xmlns:container"))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            // The second argument lets Activator use a non-public constructor; RootFiles then
            // starts as the field's empty array.
            o = ((Container)(System.Activator.CreateInstance(typeof(Container), true)));
            this.Reader.MoveToElement();
            // The container element takes no attributes of its own; only namespace declarations
            // pass without being reported.
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            this.Reader.MoveToElement();
            // A self-closing container returns at once, with RootFiles left empty.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            bool flag_RootFiles = false;
            while ((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Only the first rootfiles element in the container namespace is read; the
                    // flag sends any later one to UnknownNode.
                    if (((this.Reader.LocalName == "rootfiles") 
                                && ((this.Reader.NamespaceURI == "urn:oasis:names:tc:opendocument:xmlns:container") 
                                && (flag_RootFiles == false)))) {
                        Ralmetra.Core.Documents.Epub.RootFile[] a_3 = null;
                        // If rootfiles carries xsi:nil, a_3 stays null and the existing RootFiles
                        // array is kept.
                        if (!this.ReadNull()) {
                            a_3 = ((Ralmetra.Core.Documents.Epub.RootFile[])(this.EnsureArrayIndex(a_3, 0, typeof(Ralmetra.Core.Documents.Epub.RootFile))));
                            if (this.Reader.IsEmptyElement) {
                                this.Reader.Skip();
                                a_3 = ((Ralmetra.Core.Documents.Epub.RootFile[])(this.ShrinkArray(a_3, 0, typeof(Ralmetra.Core.Documents.Epub.RootFile), false)));
                            }
                            else {
                                int count_3 = 0;
                                this.Reader.ReadStartElement();
                                this.Reader.MoveToContent();
                                while ((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                                    if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                                        // A rootfile element that is not in the container
                                        // namespace is not matched and goes to UnknownNode.
                                        if (((this.Reader.LocalName == "rootfile") 
                                                    && (this.Reader.NamespaceURI == "urn:oasis:names:tc:opendocument:xmlns:container"))) {
                                            // EnsureArrayIndex grows the array as needed before
                                            // each store, and ShrinkArray later trims it to
                                            // count_3; three rootfile children, for example, leave
                                            // an array of exactly three.
                                            a_3 = ((Ralmetra.Core.Documents.Epub.RootFile[])(this.EnsureArrayIndex(a_3, count_3, typeof(Ralmetra.Core.Documents.Epub.RootFile))));
                                            a_3[count_3] = this.ReadObject_RootFile(false, true);
                                            count_3 = (count_3 + 1);
                                        }
                                        else {
                                            this.UnknownNode(null);
                                        }
                                    }
                                    else {
                                        this.UnknownNode(null);
                                    }
                                    this.Reader.MoveToContent();
                                }
                                this.ReadEndElement();
                                a_3 = ((Ralmetra.Core.Documents.Epub.RootFile[])(this.ShrinkArray(a_3, count_3, typeof(Ralmetra.Core.Documents.Epub.RootFile), false)));
                            }
                        }
                        Ralmetra.Core.Documents.Epub.RootFile[] rootFiles = a_3;
                        if ((rootFiles != null)) {
                            o.RootFiles = rootFiles;
                        }
                        flag_RootFiles = true;
                    }
                    else {
                        this.UnknownNode(((object)(o)));
                    }
                }
                else {
                    this.UnknownNode(((object)(o)));
                }
                this.Reader.MoveToContent();
            }
            // ReadEndElement consumes the closing container tag, so the caller's reader sits after
            // it.
            this.ReadEndElement();
            return o;
        }
        
        public RootFile ReadObject_RootFile(bool isNullable, bool checkType) {
            RootFile o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName xsiType = this.GetXsiType();
                if ((xsiType != null)) {
                    if (((xsiType.Name != "RootFile") 
                                || (xsiType.Namespace != "urn:oasis:names:tc:opendocument:xmlns:container"))) {
                        throw this.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            // Called with isNullable false, so xsi:nil is not checked on a rootfile element.
            o = ((RootFile)(System.Activator.CreateInstance(typeof(RootFile), true)));
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // Only full-path with no namespace is taken; a missing attribute leaves FullPath
                // as the empty string set by its initializer.
                if ((this.Reader.LocalName == "full-path")
                            && (this.Reader.NamespaceURI == "")) {
                    o.FullPath = this.Reader.Value;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            this.Reader.MoveToElement();
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // A rootfile has no expected content, so every child node is reported and skipped
            // until the end tag.
            while ((this.Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(((object)(o)));
                }
                else {
                    this.UnknownNode(((object)(o)));
                }
                this.Reader.MoveToContent();
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// No callbacks or IDs are needed, because every name is compared as a literal string.
        /// </summary>
        protected override void InitCallbacks() {
        }
        
        protected override void InitIDs() {
        }
    }
}

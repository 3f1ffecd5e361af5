/*
 * Reads an OPF package document from the XmlReader held by the XmlSerializationReader base class
 * into the Ralmetra.Core.Documents.Epub.OPF object graph. ReadRoot_package is the entry point: it
 * checks the root element and hands off to ReadObject_package, which reads the package attributes
 * and then sends each child element to the ReadObject_ method for that element. Those methods read
 * their own attributes and collect repeated children into arrays. All of them share the single
 * Reader cursor, so each must leave it just past the element it consumed before control returns to
 * its caller. In most methods, anything not matched by both local name and namespace is passed to
 * UnknownNode, while a mismatched xsi:type or unknown enum text raises an exception.
 */
namespace Ralmetra.Core.Documents.Serializers.Package {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using System.Xml;
    using System.Reflection;
    
    
    /// <summary>
    /// Klasa powstała na podstawie schemat pliku epub3, dzięki temu odczytuje on wszystkie dane potrzebne do
    /// pracy z ebookiem.
    /// </summary>
    public class GeneratedPackageReader : System.Xml.Serialization.XmlSerializationReader {
        
        /// <summary>
        /// Looks up the non-public static XmlConvert.FromBinHexString overload that takes one
        /// string parameter, by reflection, once for the class as a static readonly field. Binding
        /// flags NonPublic and Static restrict the search to that hidden member, and the explicit
        /// parameter type array picks the single-string overload when more than one exists.
        /// </summary>
        private static readonly System.Reflection.MethodInfo fromBinHexStringMethod = typeof(System.Xml.XmlConvert).GetMethod("FromBinHexString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] {
                    typeof(string)}, null);
        
        /// <summary>
        /// Returns null for null input without using reflection at all. Otherwise the string is
        /// passed to the reflected XmlConvert method and its result is cast to a byte array, so the
        /// conversion rules and any exception on malformed text come from XmlConvert itself.
        /// </summary>
        private static byte[] FromBinHexString(string input) {
            if ((input == null)) {
                return null;
            }
            // Invoke gets null as its target because the reflected method is static, and the input
            // string travels as the only element of the argument array.
            return ((byte[])(GeneratedPackageReader.fromBinHexStringMethod.Invoke(null, new object[] {
                        input})));
        }
        
        /// <summary>
        /// Root element of the ebook.
        /// </summary>
        public object ReadRoot_package() {
            // MoveToContent skips whitespace, comments and other non-content nodes in front of the
            // root, so the name test below sees the first real element rather than a declaration
            // or comment.
            this.Reader.MoveToContent();
            // Both the local name and the namespace must match. A package element with no
            // namespace, or with a different namespace, fails here before any object is built, and
            // the caller gets the exception from CreateUnknownNodeException.
            if (((this.Reader.LocalName != "package") 
                        || (this.Reader.NamespaceURI != "http://www.idpf.org/2007/opf"))) {
                throw this.CreateUnknownNodeException();
            }
            // isNullable is false, so xsi:nil on the root is not tested and an object is returned;
            // checkType is true, so a conflicting xsi:type on the root still throws inside
            // ReadObject_package.
            return this.ReadObject_package(false, true);
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.package ReadObject_package(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.package o = null;
            // ReadNull is consulted only when the caller allows null. When it reports xsi:nil it
            // has already consumed the element, so returning null here keeps the shared cursor in
            // step with the caller's loop.
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                // GetXsiType returns null when the element carries no xsi:type attribute, and that
                // case is accepted. Only a present xsi:type whose name or namespace differs from
                // package in the OPF namespace is rejected with an exception.
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "package") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.package();
            // One flag per child element kind: slot 0 tours, 1 guide, 2 spine, 3 manifest, 4
            // metadata. A flag is set the first time its element is read, so a second manifest
            // element fails the manifest branch and reaches UnknownNode instead of overwriting
            // o.manifest.
            bool[] paramsRead = new bool[5];
            // MoveToElement puts the cursor back on the element itself so the attribute walk below
            // starts from the first attribute.
            this.Reader.MoveToElement();
            // MoveToNextAttribute visits the element's attributes in order and returns false after
            // the last one, leaving the cursor on that last attribute; the MoveToElement calls
            // after the loop return it to the element.
            while (this.Reader.MoveToNextAttribute()) {
                if (((this.Reader.LocalName == "version") 
                            && (this.Reader.NamespaceURI == ""))) {
                    // version goes through the enum mapping rather than being stored as text, so
                    // any value other than the exact strings 2.0 or 3.0 throws while attributes
                    // are still being read.
                    o.version = this.GetEnumValue_packageVersion(this.Reader.Value);
                }
                else if (((this.Reader.LocalName == "unique-identifier") 
                            && (this.Reader.NamespaceURI == ""))) {
                    // The unique-identifier attribute is stored as given in uid; the hyphenated
                    // attribute name maps to the shorter field name.
                    o.uid = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            this.Reader.MoveToElement();
            // A self-closing package element has no children: Skip moves past it and the object
            // comes back with only its attributes set, leaving tours, guide, spine, manifest and
            // metadata as the constructor left them.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            // ReadStartElement consumes the opening tag so the loop below begins on the first
            // child node.
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // The loop ends at the parent's closing tag or at end of input, where NodeType is
            // None. Children may appear in any order since each is matched by name and namespace,
            // not by position.
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if ((((this.Reader.LocalName == "tours") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (paramsRead[0] == false))) {
                        paramsRead[0] = true;
                        o.tours = this.ReadObject_tours(false, true);
                    }
                    else if ((((this.Reader.LocalName == "guide") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (paramsRead[1] == false))) {
                        paramsRead[1] = true;
                        o.guide = this.ReadObject_guide(false, true);
                    }
                    else if ((((this.Reader.LocalName == "spine") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (paramsRead[2] == false))) {
                        paramsRead[2] = true;
                        o.spine = this.ReadObject_spine(false, true);
                    }
                    else if ((((this.Reader.LocalName == "manifest") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (paramsRead[3] == false))) {
                        paramsRead[3] = true;
                        o.manifest = this.ReadObject_manifest(false, true);
                    }
                    else if ((((this.Reader.LocalName == "metadata") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (paramsRead[4] == false))) {
                        paramsRead[4] = true;
                        o.metadata = this.ReadObject_metadata(false, true);
                    }
                    else {
                        // Reached by an element with an unrecognised name, a recognised name in
                        // another namespace, or a repeat of a child already read; UnknownNode
                        // consumes it so the loop can go on.
                        this.UnknownNode(((object)(o)));
                    }
                }
                else {
                    // Non-element content between children, such as stray text, is also handed to
                    // UnknownNode, which consumes that node before the loop continues.
                    this.UnknownNode(((object)(o)));
                }
                // Each child reader leaves the cursor just after its own element; MoveToContent
                // then skips whitespace and comments so the loop test sees the next sibling or the
                // closing tag.
                this.Reader.MoveToContent();
            }
            // The base-class ReadEndElement consumes the closing package tag, so the caller
            // receives the reader positioned after the whole element.
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.packageVersion ReadObject_packageVersion(bool isNullable, bool checkType) {
            // The enum is read here from the text content of an element rather than from an
            // attribute; ReadStartElement requires the cursor to be on a start tag and moves
            // inside it.
            this.Reader.ReadStartElement();
            Ralmetra.Core.Documents.Epub.OPF.packageVersion o;
            // ReadString collects the text content up to the next markup and the mapping below
            // turns it into the enum, throwing on any text outside the two known values.
            o = this.GetEnumValue_packageVersion(this.Reader.ReadString());
            // When the text ran to the end of the input there is no closing tag left, so
            // ReadEndElement is called only while a node remains.
            if ((this.Reader.NodeType != System.Xml.XmlNodeType.None)) {
                this.Reader.ReadEndElement();
            }
            return o;
        }
        
        /// <summary>
        /// Maps version text to packageVersion with an exact, case-sensitive switch: 2.0 gives
        /// Item20, 3.0 gives Item30, and values such as 3 or 3.1 reach the default branch and throw
        /// the exception built by CreateUnknownConstantException.
        /// </summary>
        private Ralmetra.Core.Documents.Epub.OPF.packageVersion GetEnumValue_packageVersion(string xmlName) {
            switch (xmlName) {
                case "2.0":
                    return Ralmetra.Core.Documents.Epub.OPF.packageVersion.Item20;
                case "3.0":
                    return Ralmetra.Core.Documents.Epub.OPF.packageVersion.Item30;
                default:
                    throw this.CreateUnknownConstantException(xmlName, typeof(Ralmetra.Core.Documents.Epub.OPF.packageVersion));
            }
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.tours ReadObject_tours(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.tours o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            // The same xsi:type rule applies here as in the package reader: an absent xsi:type is
            // fine, and anything other than tours in the OPF namespace throws before the object is
            // created.
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "tours") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.tours();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(((object)(o)));
                }
            }
            this.Reader.MoveToElement();
            this.Reader.MoveToElement();
            // An empty tours element returns with tour left as the constructor set it, since the
            // array code further down is never reached.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            // p0 is the growing buffer of tour objects and p0Index the number stored so far; p0
            // starts null, so a tours element with no tour children ends with a null tour field.
            Ralmetra.Core.Documents.Epub.OPF.tour[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "tour") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        // EnsureArrayIndex creates a 32-slot buffer on first use and doubles it,
                        // copying existing entries, when the index reaches its length; with 40
                        // tours the buffer grows from 32 to 64 slots when the 33rd arrives.
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.tour[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.tour))));
                        // Each tour child is read with isNullable false, so xsi:nil is not tested
                        // on it, and with checkType true, so a wrong xsi:type throws.
                        p0[p0Index] = this.ReadObject_tour(false, true);
                        p0Index = (p0Index + 1);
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
            // ShrinkArray trims the buffer to p0Index entries, so 40 tours in a 64-slot buffer
            // become a 40-element array; with isNullable true and no tours read, p0 is still null
            // and stays null.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.tour[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.tour), true)));
            o.tour = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.guide ReadObject_guide(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.guide o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "guide") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.guide();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // The id attribute is the only one kept for guide; every other attribute that is
                // not a namespace declaration goes to UnknownNode.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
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
            // Buffer and count for reference children; as with tours, no reference children means
            // the field ends up null rather than an empty array.
            Ralmetra.Core.Documents.Epub.OPF.reference[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "reference") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        // Growth follows the same pattern: 32 slots at first, then 64, 128 and so
                        // on, with p0Index always the next free slot.
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.reference[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.reference))));
                        p0[p0Index] = this.ReadObject_reference(false, true);
                        p0Index = (p0Index + 1);
                    }
                    else {
                        // Children other than reference elements in the OPF namespace are passed
                        // to UnknownNode, so the array holds only reference objects, in document
                        // order.
                        this.UnknownNode(((object)(o)));
                    }
                }
                else {
                    this.UnknownNode(((object)(o)));
                }
                this.Reader.MoveToContent();
            }
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.reference[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.reference), true)));
            // The trimmed array replaces o.reference only after the whole child list is read, so a
            // partial array is never stored if a child reader throws midway.
            o.reference = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.spine ReadObject_spine(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.spine o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "spine") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.spine();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // spine keeps two attributes, id and toc, both as plain strings; the toc value is
                // stored as written.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "toc") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.toc = this.Reader.Value;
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
            // Buffer and count for itemref children, which keep document order and therefore the
            // reading order of the spine.
            Ralmetra.Core.Documents.Epub.OPF.itemref[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "itemref") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.itemref[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.itemref))));
                        // ReadObject_itemref reads one itemref, including its linear attribute,
                        // and returns with the cursor after that element.
                        p0[p0Index] = this.ReadObject_itemref(false, true);
                        p0Index = (p0Index + 1);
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
            // Trimming works as for tours: for example 5 itemrefs in the 32-slot buffer become a
            // 5-element array, and zero itemrefs give null.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.itemref[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.itemref), true)));
            o.itemref = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.manifest ReadObject_manifest(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.manifest o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "manifest") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.manifest();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    // manifest keeps only its id attribute; the items themselves come from child
                    // elements.
                    o.id = this.Reader.Value;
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
            // Buffer and count for item children of the manifest.
            Ralmetra.Core.Documents.Epub.OPF.item[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "item") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.item[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.item))));
                        p0[p0Index] = this.ReadObject_item(false, true);
                        p0Index = (p0Index + 1);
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
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.item[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.item), true)));
            // The trimmed item array lands in Items; a manifest whose children are all non-item
            // elements ends with Items null because ShrinkArray keeps a null buffer null.
            o.Items = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.metadata ReadObject_metadata(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.metadata o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "metadata") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.metadata();
            // A fresh XmlSerializerNamespaces is attached before the attribute loop, which fills
            // it with the prefixed namespace declarations found on the metadata element.
            o.Namespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
            // p0 holds the raw inner markup read further down.
            string p0 = ((string)(null));
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else {
                    // Namespace declarations are handled here instead of being skipped as in the
                    // other readers, because their prefixes are recorded on the object.
                    if (this.IsXmlnsAttribute(this.Reader.Name)) {
                        // Only prefixed declarations are kept: for xmlns:dc with some URI, Split
                        // on the colon gives dc as the prefix and the attribute value as the
                        // namespace; a bare xmlns default declaration has no colon and is not
                        // added.
                        if ((this.Reader.Name.StartsWith("xmlns") && this.Reader.Name.Contains(":"))) {
                            o.Namespaces.Add(this.Reader.Name.Split(':')[1], this.Reader.Value);
                        }
                    }
                    else {
                        // Any non-declaration attribute other than id is reported to UnknownNode,
                        // as elsewhere.
                        this.UnknownNode(((object)(o)));
                    }
                }
            }
            // After the attribute loop the cursor sits on an attribute; MoveToContent moves it
            // back to the metadata element, which ReadInnerXml needs in order to return that
            // element's content.
            this.Reader.MoveToContent();
            // ReadInnerXml returns all markup between the start and end tags as one string, child
            // elements included, and moves the reader past the end tag. That is why this method
            // has no ReadStartElement, ReadEndElement or child loop, and why no child is parsed
            // into objects. For an empty metadata element the string is empty.
            p0 = this.Reader.ReadInnerXml();
            this.Reader.MoveToContent();
            // On every path that reaches this point, Items becomes a one-element array holding
            // that raw string, whatever the metadata contains.
            o.Items = new object[] {
                    p0};
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.tour ReadObject_tour(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.tour o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "tour") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.tour();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // tour keeps id and title; both are matched only when the attribute has no
                // namespace.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "title") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.title = this.Reader.Value;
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
            // Buffer and count for site children of one tour.
            Ralmetra.Core.Documents.Epub.OPF.site[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "site") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.site[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.site))));
                        // Each site is read by ReadObject_site, which keeps id, title and href and
                        // leaves the cursor after the site element.
                        p0[p0Index] = this.ReadObject_site(false, true);
                        p0Index = (p0Index + 1);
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
            // Trimmed like the other arrays; a tour with no site children ends with site null.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.site[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.site), true)));
            o.site = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.reference ReadObject_reference(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.reference o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "reference") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.reference();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // reference keeps four attributes, id, type, title and href, all stored as plain
                // strings without validation.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "type") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.type = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "title") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.title = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "href") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.href = this.Reader.Value;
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
            
            // reference has no child elements in this mapping, so the loop only drains content:
            // every child element and text node is passed to UnknownNode, which consumes it, until
            // the closing tag is reached.
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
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
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.itemref ReadObject_itemref(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.itemref o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "itemref") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.itemref();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // itemref keeps id and idref as strings; idref is stored as written and not
                // resolved against the manifest at this point.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "idref") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.idref = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "linear") 
                            && (this.Reader.NamespaceURI == ""))) {
                    // The linear value must be exactly yes or no, otherwise
                    // GetEnumValue_itemrefLinear throws.
                    o.linear = this.GetEnumValue_itemrefLinear(this.Reader.Value);
                    // linearSpecified is set only when the attribute is present, so an itemref
                    // without linear keeps both linear and linearSpecified as the new object left
                    // them.
                    o.linearSpecified = true;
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
            
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // Any child content of an itemref is unknown to this mapping and is consumed
                    // by UnknownNode.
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
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.item ReadObject_item(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.item o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "item") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.item();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // item keeps seven attributes, each stored as plain text.
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "href") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.href = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "media-type") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.mediatype = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "fallback") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.fallback = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "fallback-style") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.fallbackstyle = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "required-namespace") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.requirednamespace = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "required-modules") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.requiredmodules = this.Reader.Value;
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
            
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    // item has no child elements in this mapping, so any child element or text is
                    // handed to UnknownNode until the closing tag.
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
        
        /// <remarks/>
        public object ReadObject_anyType(bool isNullable, bool checkType) {
            object o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                // With no xsi:type the element is read by ReadTypedPrimitive as xsd:anyType, so
                // untyped content returns whatever that base method builds rather than an OPF
                // object.
                if ((t == null)) {
                    return this.ReadTypedPrimitive(new System.Xml.XmlQualifiedName("anyType", "http://www.w3.org/2001/XMLSchema"));
                }
                else {
                    // Each known xsi:type is routed to its reader with the same isNullable and
                    // checkType values, so the chosen reader checks xsi:type again and accepts it.
                    // Types named with an OPF20 prefix are matched in the dc terms namespace, the
                    // rest in the OPF namespace.
                    if (((t.Name == "ArrayOfAnyType") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_ArrayOfAnyType(isNullable, checkType);
                    }
                    else {
                        if (((t.Name == "OPF20metadatacontent") 
                                    && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                            return this.ReadObject_OPF20metadatacontent(isNullable, checkType);
                        }
                        else {
                            if (((t.Name == "metadata") 
                                        && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                return this.ReadObject_metadata(isNullable, checkType);
                            }
                            else {
                                if (((t.Name == "item") 
                                            && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                    return this.ReadObject_item(isNullable, checkType);
                                }
                                else {
                                    // The name contains a dot here, while the method it calls has
                                    // an underscore and no dot; the xsi:type text must match the
                                    // quoted string exactly.
                                    if (((t.Name == "OPF20.manifest_content") 
                                                && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                        return this.ReadObject_OPF20manifest_content(isNullable, checkType);
                                    }
                                    else {
                                        if (((t.Name == "manifest") 
                                                    && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                            return this.ReadObject_manifest(isNullable, checkType);
                                        }
                                        else {
                                            if (((t.Name == "itemrefLinear") 
                                                        && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                return this.ReadObject_itemrefLinear(isNullable, checkType);
                                            }
                                            else {
                                                if (((t.Name == "itemref") 
                                                            && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                    return this.ReadObject_itemref(isNullable, checkType);
                                                }
                                                else {
                                                    if (((t.Name == "OPF20.spine_content") 
                                                                && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                                        return this.ReadObject_OPF20spine_content(isNullable, checkType);
                                                    }
                                                    else {
                                                        if (((t.Name == "spine") 
                                                                    && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                            return this.ReadObject_spine(isNullable, checkType);
                                                        }
                                                        else {
                                                            if (((t.Name == "site") 
                                                                        && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                return this.ReadObject_site(isNullable, checkType);
                                                            }
                                                            else {
                                                                if (((t.Name == "OPF20.tour_content") 
                                                                            && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                                                    return this.ReadObject_OPF20tour_content(isNullable, checkType);
                                                                }
                                                                else {
                                                                    if (((t.Name == "tour") 
                                                                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                        return this.ReadObject_tour(isNullable, checkType);
                                                                    }
                                                                    else {
                                                                        if (((t.Name == "OPF20.tours_content") 
                                                                                    && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                                                            return this.ReadObject_OPF20tours_content(isNullable, checkType);
                                                                        }
                                                                        else {
                                                                            if (((t.Name == "tours") 
                                                                                        && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                                return this.ReadObject_tours(isNullable, checkType);
                                                                            }
                                                                            else {
                                                                                if (((t.Name == "reference") 
                                                                                            && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                                    return this.ReadObject_reference(isNullable, checkType);
                                                                                }
                                                                                else {
                                                                                    if (((t.Name == "OPF20.guide_content") 
                                                                                                && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                                                                        return this.ReadObject_OPF20guide_content(isNullable, checkType);
                                                                                    }
                                                                                    else {
                                                                                        if (((t.Name == "guide") 
                                                                                                    && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                                            return this.ReadObject_guide(isNullable, checkType);
                                                                                        }
                                                                                        else {
                                                                                            if (((t.Name == "OPF20.package_content") 
                                                                                                        && (t.Namespace == "http://purl.org/dc/terms/"))) {
                                                                                                return this.ReadObject_OPF20package_content(isNullable, checkType);
                                                                                            }
                                                                                            else {
                                                                                                if (((t.Name == "packageVersion") 
                                                                                                            && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                                                    return this.ReadObject_packageVersion(isNullable, checkType);
                                                                                                }
                                                                                                else {
                                                                                                    if (((t.Name == "package") 
                                                                                                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                                                                                                        return this.ReadObject_package(isNullable, checkType);
                                                                                                    }
                                                                                                    else {
                                                                                                        // Any other type name, or a known name in a
                                                                                                        // different namespace, goes to ReadTypedPrimitive
                                                                                                        // for the built-in schema types; only anyType in the
                                                                                                        // OPF namespace falls through to the plain object
                                                                                                        // below.
                                                                                                        if (((t.Name != "anyType") 
                                                                                                                    || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                                                                                                            return this.ReadTypedPrimitive(t);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The fallback result is a bare object: attributes other than namespace declarations
            // and all child content are reported to UnknownNode, and the element is fully consumed
            // before returning.
            o = new object();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
                    this.UnknownNode(o);
                }
            }
            this.Reader.MoveToElement();
            this.Reader.MoveToElement();
            // A self-closing element yields the bare object without entering the content loop.
            if (this.Reader.IsEmptyElement) {
                this.Reader.Skip();
                return o;
            }
            this.Reader.ReadStartElement();
            this.Reader.MoveToContent();
            
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    this.UnknownNode(o);
                }
                else {
                    this.UnknownNode(o);
                }
                this.Reader.MoveToContent();
            }
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.site ReadObject_site(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.site o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // site accepts no xsi:type other than its own name in the OPF namespace; a
                    // missing xsi:type is fine.
                    if (((t.Name != "site") 
                                || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                        throw this.CreateUnknownTypeException(t);
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.site();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (((this.Reader.LocalName == "id") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.id = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "title") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.title = this.Reader.Value;
                }
                else if (((this.Reader.LocalName == "href") 
                            && (this.Reader.NamespaceURI == ""))) {
                    o.href = this.Reader.Value;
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
            
            // site has no child elements in this mapping, so its content is drained through
            // UnknownNode.
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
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
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.itemrefLinear ReadObject_itemrefLinear(bool isNullable, bool checkType) {
            // Like ReadObject_packageVersion, this reads the enum from element text, consuming the
            // start tag first.
            this.Reader.ReadStartElement();
            Ralmetra.Core.Documents.Epub.OPF.itemrefLinear o;
            // The collected text must be exactly yes or no; for example Yes or a padded value
            // throws through the default branch of the mapping.
            o = this.GetEnumValue_itemrefLinear(this.Reader.ReadString());
            // The closing tag is read only while a node remains, so text that ends the input does
            // not fail here.
            if ((this.Reader.NodeType != System.Xml.XmlNodeType.None)) {
                this.Reader.ReadEndElement();
            }
            return o;
        }
        
        /// <summary>
        /// Exact, case-sensitive mapping of the linear value: yes and no map to the matching
        /// members, and anything else throws the exception built by CreateUnknownConstantException.
        /// </summary>
        private Ralmetra.Core.Documents.Epub.OPF.itemrefLinear GetEnumValue_itemrefLinear(string xmlName) {
            switch (xmlName) {
                case "yes":
                    return Ralmetra.Core.Documents.Epub.OPF.itemrefLinear.yes;
                case "no":
                    return Ralmetra.Core.Documents.Epub.OPF.itemrefLinear.no;
                default:
                    throw this.CreateUnknownConstantException(xmlName, typeof(Ralmetra.Core.Documents.Epub.OPF.itemrefLinear));
            }
        }
        
        /// <remarks/>
        public object[] ReadObject_ArrayOfAnyType(bool isNullable, bool checkType) {
            object[] o = null;
            // An xsi:nil element gives a null array; otherwise an array is returned, possibly
            // empty.
            if ((this.ReadNull() == false)) {
                // A 32-slot buffer is created before the emptiness check; for a self-closing
                // element ShrinkArray with isNullable false trims it to a zero-length array, so
                // nil and empty differ as null versus a 0-length array.
                o = ((object[])(this.EnsureArrayIndex(null, 0, typeof(object))));
                if (this.Reader.IsEmptyElement) {
                    this.Reader.Skip();
                    o = ((object[])(this.ShrinkArray(o, 0, typeof(object), false)));
                }
                else {
                    int ct = 0;
                    this.Reader.ReadStartElement();
                    this.Reader.MoveToContent();
                    while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                                || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                        if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                            bool conditionBlock3 = false;
                            // Only anyType elements in the OPF namespace become entries, and
                            // whatever xsi:type they carry picks the reader inside
                            // ReadObject_anyType.
                            if (((this.Reader.LocalName == "anyType") 
                                        && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                                conditionBlock3 = true;
                            }
                            if ((conditionBlock3 == true)) {
                                o = ((object[])(this.EnsureArrayIndex(o, ct, typeof(object))));
                                // Entries are read with isNullable true, so a child marked xsi:nil
                                // is stored as a null entry and still counts toward ct.
                                o[ct] = this.ReadObject_anyType(true, true);
                                ct = (ct + 1);
                            }
                            else {
                                // Unknown children are reported with null as the owning object,
                                // since the result here is an array rather than an object.
                                this.UnknownNode(null);
                            }
                        }
                        else {
                            this.UnknownNode(null);
                        }
                        this.Reader.MoveToContent();
                    }
                    this.ReadEndElement();
                    // ct is the number of entries actually read; three anyType children give ct 3
                    // and a 3-element array trimmed from 32 slots, and zero children give an empty
                    // array.
                    o = ((object[])(this.ShrinkArray(o, ct, typeof(object), false)));
                }
            }
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent ReadObject_OPF20metadatacontent(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of metadata in the OPF namespace hands the element to
                    // ReadObject_metadata, so the caller can receive a metadata object rather than
                    // OPF20metadatacontent.
                    if (((t.Name == "metadata") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_metadata(isNullable, checkType);
                    }
                    else {
                        // The method's own type is accepted only under the name
                        // OPF20metadatacontent in the OPF namespace; every other xsi:type throws.
                        if (((t.Name != "OPF20metadatacontent") 
                                    || (t.Namespace != "http://www.idpf.org/2007/opf"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // This type maps no attributes, so every attribute other than a namespace
                // declaration is reported as unknown.
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            // readCallbackFlag guards the single Items child at slot 2; once set, a second Items
            // element fails the test and goes to UnknownNode.
            bool[] readCallbackFlag = new bool[3];
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if ((((this.Reader.LocalName == "Items") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[2] == false))) {
                        object[] p0 = null;
                        // The Items element is itself the array wrapper: xsi:nil leaves p0 null,
                        // an empty Items gives a zero-length array, and otherwise each anyType
                        // child is read just as in ReadObject_ArrayOfAnyType.
                        if ((this.ReadNull() == false)) {
                            p0 = ((object[])(this.EnsureArrayIndex(null, 0, typeof(object))));
                            if (this.Reader.IsEmptyElement) {
                                this.Reader.Skip();
                                p0 = ((object[])(this.ShrinkArray(p0, 0, typeof(object), false)));
                            }
                            else {
                                int p0Index = 0;
                                this.Reader.ReadStartElement();
                                this.Reader.MoveToContent();
                                while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                                            || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                                    if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                                        bool conditionBlock3 = false;
                                        if (((this.Reader.LocalName == "anyType") 
                                                    && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                                            conditionBlock3 = true;
                                        }
                                        if ((conditionBlock3 == true)) {
                                            p0 = ((object[])(this.EnsureArrayIndex(p0, p0Index, typeof(object))));
                                            // Child entries are read with isNullable true, so nil
                                            // children become null slots in the array.
                                            p0[p0Index] = this.ReadObject_anyType(true, true);
                                            p0Index = (p0Index + 1);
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
                                p0 = ((object[])(this.ShrinkArray(p0, p0Index, typeof(object), false)));
                            }
                        }
                        // o.Items is assigned only when p0 is non-null, so a nil Items element
                        // leaves whatever the constructor set in place.
                        if ((p0 != null)) {
                            o.Items = p0;
                        }
                        // The flag is set after the whole Items element has been read, whether it
                        // was nil, empty or filled.
                        readCallbackFlag[2] = true;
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
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent ReadObject_OPF20manifest_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of manifest in the OPF namespace delegates to
                    // ReadObject_manifest; the method's own type name is expected in the dc terms
                    // namespace, and any other pairing throws.
                    if (((t.Name == "manifest") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_manifest(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.manifest_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // No attributes are mapped for this type, so any attribute other than a namespace
                // declaration is unknown.
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            // Buffer and count for item children, filled exactly as in ReadObject_manifest.
            Ralmetra.Core.Documents.Epub.OPF.item[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "item") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.item[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.item))));
                        p0[p0Index] = this.ReadObject_item(false, true);
                        p0Index = (p0Index + 1);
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
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.item[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.item), true)));
            // Items is set even when no item was read, in which case it becomes null through
            // ShrinkArray.
            o.Items = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent ReadObject_OPF20spine_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of spine in the OPF namespace delegates to ReadObject_spine;
                    // this type's own name must come in the dc terms namespace.
                    if (((t.Name == "spine") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_spine(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.spine_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                // Unlike ReadObject_spine, this reader keeps neither id nor toc, so both are
                // reported as unknown attributes.
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            Ralmetra.Core.Documents.Epub.OPF.itemref[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "itemref") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.itemref[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.itemref))));
                        p0[p0Index] = this.ReadObject_itemref(false, true);
                        p0Index = (p0Index + 1);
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
            // For example 12 itemref children become a 12-element array; none at all leaves
            // itemref null.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.itemref[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.itemref), true)));
            o.itemref = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent ReadObject_OPF20tour_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of tour in the OPF namespace delegates to ReadObject_tour, which
                    // also reads id and title; this reader maps no attributes.
                    if (((t.Name == "tour") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_tour(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.tour_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            Ralmetra.Core.Documents.Epub.OPF.site[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "site") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.site[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.site))));
                        p0[p0Index] = this.ReadObject_site(false, true);
                        p0Index = (p0Index + 1);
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
            // Site children are gathered and trimmed as in ReadObject_tour, with null for a tour
            // content element that has none.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.site[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.site), true)));
            o.site = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent ReadObject_OPF20tours_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of tours in the OPF namespace delegates to ReadObject_tours; the
                    // own type name must be in the dc terms namespace.
                    if (((t.Name == "tours") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_tours(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.tours_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            Ralmetra.Core.Documents.Epub.OPF.tour[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "tour") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.tour[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.tour))));
                        p0[p0Index] = this.ReadObject_tour(false, true);
                        p0Index = (p0Index + 1);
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
            // The tour array is trimmed to the number read, or left null when there were none.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.tour[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.tour), true)));
            o.tour = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent ReadObject_OPF20guide_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of guide in the OPF namespace delegates to ReadObject_guide;
                    // otherwise only this type's own name in the dc terms namespace is accepted.
                    if (((t.Name == "guide") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_guide(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.guide_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            Ralmetra.Core.Documents.Epub.OPF.reference[] p0 = null;
            int p0Index = 0;
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((this.Reader.LocalName == "reference") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf"))) {
                        p0 = ((Ralmetra.Core.Documents.Epub.OPF.reference[])(this.EnsureArrayIndex(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.reference))));
                        p0[p0Index] = this.ReadObject_reference(false, true);
                        p0Index = (p0Index + 1);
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
            // Reference children are trimmed and stored as in ReadObject_guide.
            p0 = ((Ralmetra.Core.Documents.Epub.OPF.reference[])(this.ShrinkArray(p0, p0Index, typeof(Ralmetra.Core.Documents.Epub.OPF.reference), true)));
            o.reference = p0;
            this.ReadEndElement();
            return o;
        }
        
        /// <remarks/>
        public Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent ReadObject_OPF20package_content(bool isNullable, bool checkType) {
            Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent o = null;
            if ((isNullable && this.ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = this.GetXsiType();
                if ((t != null)) {
                    // An xsi:type of package in the OPF namespace delegates to ReadObject_package,
                    // which also reads the version, unique-identifier and id attributes that this
                    // reader does not map.
                    if (((t.Name == "package") 
                                && (t.Namespace == "http://www.idpf.org/2007/opf"))) {
                        return this.ReadObject_package(isNullable, checkType);
                    }
                    else {
                        if (((t.Name != "OPF20.package_content") 
                                    || (t.Namespace != "http://purl.org/dc/terms/"))) {
                            throw this.CreateUnknownTypeException(t);
                        }
                    }
                }
            }
            o = new Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent();
            this.Reader.MoveToElement();
            while (this.Reader.MoveToNextAttribute()) {
                if (!this.IsXmlnsAttribute(this.Reader.Name)) {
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
            // Five slots of this seven-slot array guard the child kinds: 2 metadata, 3 manifest, 4
            // spine, 5 tours and 6 guide. Each child is accepted once; a repeat goes to
            // UnknownNode.
            bool[] readCallbackFlag = new bool[7];
            while (!((this.Reader.NodeType == System.Xml.XmlNodeType.EndElement) 
                        || (this.Reader.NodeType == System.Xml.XmlNodeType.None))) {
                if ((this.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if ((((this.Reader.LocalName == "tours") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[5] == false))) {
                        readCallbackFlag[5] = true;
                        o.tours = this.ReadObject_tours(false, true);
                    }
                    else if ((((this.Reader.LocalName == "guide") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[6] == false))) {
                        readCallbackFlag[6] = true;
                        o.guide = this.ReadObject_guide(false, true);
                    }
                    else if ((((this.Reader.LocalName == "spine") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[4] == false))) {
                        readCallbackFlag[4] = true;
                        o.spine = this.ReadObject_spine(false, true);
                    }
                    else if ((((this.Reader.LocalName == "manifest") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[3] == false))) {
                        readCallbackFlag[3] = true;
                        o.manifest = this.ReadObject_manifest(false, true);
                    }
                    else if ((((this.Reader.LocalName == "metadata") 
                                && (this.Reader.NamespaceURI == "http://www.idpf.org/2007/opf")) 
                                && (readCallbackFlag[2] == false))) {
                        readCallbackFlag[2] = true;
                        // Metadata is read through ReadObject_metadata, so o.metadata holds the
                        // raw inner markup string rather than parsed elements.
                        o.metadata = this.ReadObject_metadata(false, true);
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
            // Consumes the closing tag after the last child, leaving the reader after this element
            // for the caller.
            this.ReadEndElement();
            return o;
        }
        
        /// <summary>
        /// InitCallbacks and InitIDs are abstract in XmlSerializationReader and must be overridden;
        /// this reader registers nothing in either, so both bodies are empty.
        /// </summary>
        protected override void InitCallbacks() {
        }
        
        protected override void InitIDs() {
        }
    }
}

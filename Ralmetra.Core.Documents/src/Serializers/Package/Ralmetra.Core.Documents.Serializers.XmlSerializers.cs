/*
 * Turns an EPUB OPF package object graph into indented XML by extending the framework's
 * XmlSerializationWriter. WriteRoot_package wraps the current writer, emits the XML declaration
 * and passes the root to WriteObject_package. That method writes its attributes, then the
 * metadata, manifest, spine, tours and guide sections in that fixed order. Each section writer
 * loops over its child arrays and calls the matching per-element writer. Every WriteObject_ method
 * takes the same switches, which decide whether a null becomes a nil element, whether an xsi:type
 * attribute is added and whether the element's own tags are written. Untyped values go through
 * WriteObject_anyType, which picks a writer by exact runtime type.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;


namespace Ralmetra.Core.Documents.Serializers.Package
{
    public class GeneratedPackageWriter : System.Xml.Serialization.XmlSerializationWriter
    {
        
        const string xmlNamespace = "http://www.w3.org/2000/xmlns/";
        
        /// <summary>
        /// Looked up once by name and by a single byte[] parameter, so only that overload can
        /// match; the static helper below invokes it through reflection.
        /// </summary>
        private static readonly System.Reflection.MethodInfo toBinHexStringMethod = typeof(System.Xml.XmlConvert).GetMethod("ToBinHexString", (BindingFlags.Static | BindingFlags.Public), null, new System.Type[] {
                    typeof(byte[])}, null);
        
        /// <summary>
        /// XmlSerializationWriter declares this member abstract, so it must be overridden; this
        /// writer registers no callbacks, so the body stays empty.
        /// </summary>
        protected override void InitCallbacks()
        {
        }
        
        /// <summary>
        /// Returns null for a null array without touching the reflected method; otherwise the
        /// static method is invoked with no target instance and its result is cast to string.
        /// </summary>
        private static string ToBinHexString(byte[] input)
        {
            if ((input != null))
            {
                return ((string)(toBinHexStringMethod.Invoke(null, new object[] {
                            input})));
            }
            return null;
        }
        
        /// <summary>
        /// Entry point for a whole document. A non-package argument makes the cast below throw,
        /// while a null argument passes the cast and reaches WriteObject_package, which writes a
        /// nil package element because isNullable is true there.
        /// </summary>
        public void WriteRoot_package(object o)
        {
            // Replaces the inherited writer with a wrapper around it. All later output is then
            // indented by two spaces per level with "\n" line breaks, and line breaks inside
            // written content are replaced with "\n" too. Every method below writes through
            // this.Writer, so it only gets this formatting when the document is started here.
            this.Writer = XmlWriter.Create(this.Writer, new XmlWriterSettings
            {
              Indent = true,
              IndentChars = "  ",
              NewLineChars = "\n",
              NewLineHandling = NewLineHandling.Replace
            });
            // Writes the XML declaration, which has to come before the first element, so it runs
            // before TopLevelElement and the root write.
            this.WriteStartDocument();
            Ralmetra.Core.Documents.Epub.OPF.package ob = ((Ralmetra.Core.Documents.Epub.OPF.package)(o));
            // Called once before the root element, as the base writer expects for each top-level
            // element it writes.
            this.TopLevelElement();
            // The root is written as "package" in the OPF namespace. needType is false, so the
            // root carries no xsi:type. writeWrappingElem is true, so the package start and end
            // tags are produced by this call.
            this.WriteObject_package(ob, "package", "http://www.idpf.org/2007/opf", true, false, true);
        }
        
        /// <summary>
        /// Null object: a nil element is written only when isNullable is true, otherwise nothing at
        /// all. An object whose runtime type is not exactly package is rejected with an exception.
        /// Otherwise the output is start tag, optional xsi:type, attributes, the five sections and
        /// end tag, each step in that order.
        /// </summary>
        private void WriteObject_package(Ralmetra.Core.Documents.Epub.OPF.package ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                // WriteNullTagLiteral writes an empty element marked xsi:nil="true". Callers here
                // pass isNullable true only for the root and for anyType entries, or forward what
                // they received, so null sections and null child entries are skipped silently.
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            // Exact type comparison, not an is test: an instance of a class derived from package
            // throws here instead of being written as a package.
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.package)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            // With writeWrappingElem false, the attributes and children go onto whatever element
            // is currently open; every call in this class passes true or forwards its caller's
            // value.
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            // needType is false for ordinary child elements. It is true only when the call comes
            // through WriteObject_anyType or a content writer, where the xsi:type attribute
            // records the exact type that was written.
            if (needType)
            {
                this.WriteXsiType("package", "http://www.idpf.org/2007/opf");
            }
            // Attributes must all be written before any child element, which is why version,
            // unique-identifier and id come first. For example, Item30 is written as
            // version="3.0", and an undefined version value throws from
            // GetEnumValue_packageVersion. The string attributes are left out by the base
            // WriteAttribute when they are null.
            this.WriteAttribute("version", "", this.GetEnumValue_packageVersion(ob.version));
            this.WriteAttribute("unique-identifier", "", ob.uid);
            this.WriteAttribute("id", "", ob.id);
            // The sections are written with isNullable false, so a null section is omitted rather
            // than written as a nil element. For example, a package whose tours is null produces
            // metadata, manifest, spine and guide only. The order of these calls fixes the order
            // of elements in the output.
            this.WriteObject_metadata(ob.metadata, "metadata", "http://www.idpf.org/2007/opf", false, false, true);
            this.WriteObject_manifest(ob.manifest, "manifest", "http://www.idpf.org/2007/opf", false, false, true);
            this.WriteObject_spine(ob.spine, "spine", "http://www.idpf.org/2007/opf", false, false, true);
            this.WriteObject_tours(ob.tours, "tours", "http://www.idpf.org/2007/opf", false, false, true);
            this.WriteObject_guide(ob.guide, "guide", "http://www.idpf.org/2007/opf", false, false, true);
            if (writeWrappingElem)
            {
                // Receives the same object that was given to WriteStartElement, closing the
                // element opened above.
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a packageVersion as element text rather than as an attribute; it is reached from
        /// WriteObject_anyType. Being an enum, the value cannot be null, so there is no null branch
        /// and isNullable is never consulted.
        /// </summary>
        private void WriteObject_packageVersion(Ralmetra.Core.Documents.Epub.OPF.packageVersion ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.packageVersion)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("packageVersion", "http://www.idpf.org/2007/opf");
            }
            // Writes the text directly to the underlying writer, which escapes it; Item20, for
            // example, becomes the text 2.0 between the tags.
            this.Writer.WriteString(this.GetEnumValue_packageVersion(ob));
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Maps each defined member to its literal text: Item20 to "2.0" and Item30 to "3.0". Any
        /// other numeric value, such as (packageVersion)5, throws an invalid enum value exception
        /// carrying "5" and the enum's full type name.
        /// </summary>
        private string GetEnumValue_packageVersion(Ralmetra.Core.Documents.Epub.OPF.packageVersion val)
        {
            switch (val)
            {
                case Ralmetra.Core.Documents.Epub.OPF.packageVersion.Item20:
                return "2.0";
                case Ralmetra.Core.Documents.Epub.OPF.packageVersion.Item30:
                return "3.0";
                default:
                throw this.CreateInvalidEnumValueException(((long)(val)).ToString(), "Ralmetra.Core.Documents.Epub.OPF.packageVersion");
            }
        }
        
        /// <summary>
        /// Follows the same null and exact-type rules as the other writers. The metadata element
        /// also carries the prefix declarations held in ob.Namespaces, and its content comes from
        /// the untyped Items array.
        /// </summary>
        private void WriteObject_metadata(Ralmetra.Core.Documents.Epub.OPF.metadata ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.metadata)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                // The extra arguments request an unprefixed start tag and pass ob.Namespaces, so
                // the namespace declarations held by the object are written on this element.
                this.WriteStartElement(element, namesp, ob, false, ob.Namespaces);
            }
            if (needType)
            {
                this.WriteXsiType("metadata", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            if (((ob.Items != null) 
                        && ((ob.Items.Length == 1) 
                        && (ob.Items[0] is string))))
            {
                this.Writer.WriteRaw(((string)(ob.Items[0])));
            }
            else
            {
                // In this branch, each entry of Items is written as an anyType child inside one
                // Items wrapper element. A null Items array writes no wrapper at all, while an
                // empty array writes an empty Items element.
                if ((ob.Items != null))
                {
                    this.WriteStartElement("Items", "http://www.idpf.org/2007/opf", ob.Items);
                    for (int i = 0; (i < ob.Items.Length); i = (i + 1))
                    {
                        // isNullable is true here, so a null entry still produces a nil anyType
                        // element and keeps its position in the list; non-null entries are
                        // dispatched by runtime type in WriteObject_anyType.
                        this.WriteObject_anyType(ob.Items[i], "anyType", "http://www.idpf.org/2007/opf", true, false, true);
                    }
                    // Closes the Items wrapper, passing the same ob.Items object that was given
                    // when it was opened.
                    this.WriteEndElement(ob.Items);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a manifest element carrying an id attribute and one item child per entry of
        /// Items, in array order.
        /// </summary>
        private void WriteObject_manifest(Ralmetra.Core.Documents.Epub.OPF.manifest ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.manifest)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("manifest", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            // A null Items array writes a manifest with no children. Null entries inside the array
            // are skipped, because WriteObject_item receives isNullable false.
            if ((ob.Items != null))
            {
                for (int i = 0; (i < ob.Items.Length); i = (i + 1))
                {
                    // Each manifest entry is written as an item element in the OPF namespace, with
                    // no xsi:type because needType is false.
                    this.WriteObject_item(ob.Items[i], "item", "http://www.idpf.org/2007/opf", false, false, true);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a spine element with id and toc attributes and one itemref child per array entry,
        /// in array order.
        /// </summary>
        private void WriteObject_spine(Ralmetra.Core.Documents.Epub.OPF.spine ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.spine)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("spine", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            // toc is handled like any other string attribute; when it is null, no toc attribute
            // appears.
            this.WriteAttribute("toc", "", ob.toc);
            // A null itemref array gives an empty spine element, and null entries are dropped
            // rather than written as nil elements.
            if ((ob.itemref != null))
            {
                for (int i = 0; (i < ob.itemref.Length); i = (i + 1))
                {
                    this.WriteObject_itemref(ob.itemref[i], "itemref", "http://www.idpf.org/2007/opf", false, false, true);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a tours element: an id attribute, then one tour child per non-null entry of the
        /// tour array.
        /// </summary>
        private void WriteObject_tours(Ralmetra.Core.Documents.Epub.OPF.tours ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.tours)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("tours", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            if ((ob.tour != null))
            {
                for (int i = 0; (i < ob.tour.Length); i = (i + 1))
                {
                    this.WriteObject_tour(ob.tour[i], "tour", "http://www.idpf.org/2007/opf", false, false, true);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a guide element: an id attribute, then one reference child per non-null entry of
        /// the reference array.
        /// </summary>
        private void WriteObject_guide(Ralmetra.Core.Documents.Epub.OPF.guide ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.guide)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("guide", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            if ((ob.reference != null))
            {
                for (int i = 0; (i < ob.reference.Length); i = (i + 1))
                {
                    this.WriteObject_reference(ob.reference[i], "reference", "http://www.idpf.org/2007/opf", false, false, true);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a value whose type is only known at run time. A null becomes a nil element when
        /// isNullable is true. Otherwise the exact runtime type selects a writer, and each typed
        /// writer is called with needType true, so an xsi:type attribute records which type was
        /// written. Types not matched fall through to an XmlNode array check and finally to
        /// WriteTypedPrimitive.
        /// </summary>
        private void WriteObject_anyType(object ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            // A bare object instance has no content, so the method returns without writing
            // anything, not even the element.
            if ((type == typeof(object)))
            {
                return;
            }
            // Nested object arrays recurse through WriteObject_ArrayOfAnyType, whose entries come
            // back here. For example, an entry holding object[] { "a", 1 } produces an element
            // typed ArrayOfAnyType containing two anyType children.
            if ((type == typeof(object[])))
            {
                this.WriteObject_ArrayOfAnyType(((object[])(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            // Each check uses ==. An instance of a class not listed here, even one derived from a
            // listed class, goes on past all of them to the checks at the end.
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent)))
            {
                this.WriteObject_OPF20metadatacontent(((Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.metadata)))
            {
                this.WriteObject_metadata(((Ralmetra.Core.Documents.Epub.OPF.metadata)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.item)))
            {
                this.WriteObject_item(((Ralmetra.Core.Documents.Epub.OPF.item)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent)))
            {
                this.WriteObject_OPF20manifest_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.manifest)))
            {
                this.WriteObject_manifest(((Ralmetra.Core.Documents.Epub.OPF.manifest)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.itemrefLinear)))
            {
                this.WriteObject_itemrefLinear(((Ralmetra.Core.Documents.Epub.OPF.itemrefLinear)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.itemref)))
            {
                this.WriteObject_itemref(((Ralmetra.Core.Documents.Epub.OPF.itemref)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent)))
            {
                this.WriteObject_OPF20spine_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.spine)))
            {
                this.WriteObject_spine(((Ralmetra.Core.Documents.Epub.OPF.spine)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.site)))
            {
                this.WriteObject_site(((Ralmetra.Core.Documents.Epub.OPF.site)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent)))
            {
                this.WriteObject_OPF20tour_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.tour)))
            {
                this.WriteObject_tour(((Ralmetra.Core.Documents.Epub.OPF.tour)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent)))
            {
                this.WriteObject_OPF20tours_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.tours)))
            {
                this.WriteObject_tours(((Ralmetra.Core.Documents.Epub.OPF.tours)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.reference)))
            {
                this.WriteObject_reference(((Ralmetra.Core.Documents.Epub.OPF.reference)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent)))
            {
                this.WriteObject_OPF20guide_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.guide)))
            {
                this.WriteObject_guide(((Ralmetra.Core.Documents.Epub.OPF.guide)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent)))
            {
                this.WriteObject_OPF20package_content(((Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            // Enum values arrive boxed, and the unboxing cast recovers the packageVersion so it
            // can be written as element text with an xsi:type.
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.packageVersion)))
            {
                this.WriteObject_packageVersion(((Ralmetra.Core.Documents.Epub.OPF.packageVersion)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.package)))
            {
                this.WriteObject_package(((Ralmetra.Core.Documents.Epub.OPF.package)(ob)), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            // Arrays of XmlNode, or of a class derived from it such as XmlElement, are copied node
            // by node inside an anyType element in the OPF namespace.
            if ((ob.GetType().IsArray 
                        && typeof(XmlNode).IsAssignableFrom(ob.GetType().GetElementType())))
            {
                this.Writer.WriteStartElement("anyType", "http://www.idpf.org/2007/opf");
                foreach (XmlNode node in ((System.Collections.IEnumerable)(ob)))
                {
                    // WriteTo serializes each node and its descendants into the current writer.
                    // After WriteRoot_package has wrapped the writer, these nodes are indented
                    // like the rest of the output.
                    node.WriteTo(this.Writer);
                }
                this.Writer.WriteEndElement();
                return;
            }
            // Any remaining value, such as a string or a number, is handed to the base writer as a
            // typed primitive. The final true asks for an xsi:type attribute naming the primitive
            // type.
            this.WriteTypedPrimitive(element, namesp, ob, true);
        }
        
        /// <summary>
        /// Writes an item element, which has attributes and no children. Each of the seven string
        /// attributes is omitted when its property is null, so an item with only id, href and
        /// mediatype set produces three attributes.
        /// </summary>
        private void WriteObject_item(Ralmetra.Core.Documents.Epub.OPF.item ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.item)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("item", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            this.WriteAttribute("href", "", ob.href);
            this.WriteAttribute("media-type", "", ob.mediatype);
            this.WriteAttribute("fallback", "", ob.fallback);
            this.WriteAttribute("fallback-style", "", ob.fallbackstyle);
            this.WriteAttribute("required-namespace", "", ob.requirednamespace);
            this.WriteAttribute("required-modules", "", ob.requiredmodules);
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes an itemref element with id and idref, and adds linear only when the companion
        /// flag is set.
        /// </summary>
        private void WriteObject_itemref(Ralmetra.Core.Documents.Epub.OPF.itemref ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.itemref)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("itemref", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            this.WriteAttribute("idref", "", ob.idref);
            // linearSpecified decides whether linear appears at all. When the flag is false, the
            // attribute is left out whatever value linear holds. When it is true,
            // itemrefLinear.no, for example, is written as linear="no".
            if (ob.linearSpecified)
            {
                this.WriteAttribute("linear", "", this.GetEnumValue_itemrefLinear(ob.linear));
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a tour element with id and title attributes and one site child per non-null entry
        /// of the site array.
        /// </summary>
        private void WriteObject_tour(Ralmetra.Core.Documents.Epub.OPF.tour ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.tour)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("tour", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            this.WriteAttribute("title", "", ob.title);
            if ((ob.site != null))
            {
                for (int i = 0; (i < ob.site.Length); i = (i + 1))
                {
                    this.WriteObject_site(ob.site[i], "site", "http://www.idpf.org/2007/opf", false, false, true);
                }
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes a reference element with four string attributes (id, type, title and href) and no
        /// children; each null property leaves its attribute out.
        /// </summary>
        private void WriteObject_reference(Ralmetra.Core.Documents.Epub.OPF.reference ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.reference)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("reference", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            this.WriteAttribute("type", "", ob.type);
            this.WriteAttribute("title", "", ob.title);
            this.WriteAttribute("href", "", ob.href);
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes an object array as one element whose children are anyType elements. It is called
        /// from WriteObject_anyType with needType true, so the element carries xsi:type
        /// ArrayOfAnyType.
        /// </summary>
        private void WriteObject_ArrayOfAnyType(object[] ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            // Only a plain object[] passes this check; an array whose runtime element type is
            // narrower, such as a string[] held as object[], throws here.
            if ((ob.GetType() != typeof(object[])))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("ArrayOfAnyType", "http://www.idpf.org/2007/opf");
            }
            for (int i = 0; (i < ob.Length); i = (i + 1))
            {
                // isNullable is true, so a null entry keeps its place as a nil anyType element
                // instead of vanishing from the sequence.
                this.WriteObject_anyType(ob[i], "anyType", "http://www.idpf.org/2007/opf", true, false, true);
            }
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Accepts two runtime types. The content type itself is written here directly, and the
        /// derived metadata class is handed to its own writer with needType true. Any other runtime
        /// type throws.
        /// </summary>
        private void WriteObject_OPF20metadatacontent(Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20metadatacontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20metadatacontent", "http://www.idpf.org/2007/opf");
                }
                // Children go inside an Items wrapper, each as an anyType element dispatched by
                // runtime type; a null Items array writes no wrapper.
                if ((ob.Items != null))
                {
                    this.WriteStartElement("Items", "http://www.idpf.org/2007/opf", ob.Items);
                    for (int i = 0; (i < ob.Items.Length); i = (i + 1))
                    {
                        this.WriteObject_anyType(ob.Items[i], "anyType", "http://www.idpf.org/2007/opf", true, false, true);
                    }
                    this.WriteEndElement(ob.Items);
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            // A metadata instance reaches this branch when it is passed through a variable of the
            // content type. The call forwards every argument except needType, which it forces to
            // true.
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.metadata)))
            {
                this.WriteObject_metadata(((Ralmetra.Core.Documents.Epub.OPF.metadata)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes an OPF20manifestcontent directly, or forwards a manifest instance to
        /// WriteObject_manifest, which also writes an id attribute; other runtime types throw.
        /// </summary>
        private void WriteObject_OPF20manifest_content(Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20manifestcontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.manifest_content", "http://purl.org/dc/terms/");
                }
                // The item children are written directly under the element, without the Items
                // wrapper that the metadata content writer uses.
                if ((ob.Items != null))
                {
                    for (int i = 0; (i < ob.Items.Length); i = (i + 1))
                    {
                        this.WriteObject_item(ob.Items[i], "item", "http://www.idpf.org/2007/opf", false, false, true);
                    }
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.manifest)))
            {
                this.WriteObject_manifest(((Ralmetra.Core.Documents.Epub.OPF.manifest)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes a linear value as element text, for example yes, when reached from
        /// WriteObject_anyType; as an enum, the value has no null case.
        /// </summary>
        private void WriteObject_itemrefLinear(Ralmetra.Core.Documents.Epub.OPF.itemrefLinear ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.itemrefLinear)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("itemrefLinear", "http://www.idpf.org/2007/opf");
            }
            this.Writer.WriteString(this.GetEnumValue_itemrefLinear(ob));
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Maps yes to "yes" and no to "no". Any other numeric value throws an invalid enum value
        /// exception carrying that number; (itemrefLinear)2, for example, gives "2".
        /// </summary>
        private string GetEnumValue_itemrefLinear(Ralmetra.Core.Documents.Epub.OPF.itemrefLinear val)
        {
            switch (val)
            {
                case Ralmetra.Core.Documents.Epub.OPF.itemrefLinear.yes:
                return "yes";
                case Ralmetra.Core.Documents.Epub.OPF.itemrefLinear.no:
                return "no";
                default:
                throw this.CreateInvalidEnumValueException(((long)(val)).ToString(), "Ralmetra.Core.Documents.Epub.OPF.itemrefLinear");
            }
        }
        
        /// <summary>
        /// Writes an OPF20spinecontent with only its itemref children, or forwards a spine instance
        /// to WriteObject_spine, which also writes id and toc; other runtime types throw.
        /// </summary>
        private void WriteObject_OPF20spine_content(Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20spinecontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.spine_content", "http://purl.org/dc/terms/");
                }
                if ((ob.itemref != null))
                {
                    for (int i = 0; (i < ob.itemref.Length); i = (i + 1))
                    {
                        this.WriteObject_itemref(ob.itemref[i], "itemref", "http://www.idpf.org/2007/opf", false, false, true);
                    }
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.spine)))
            {
                this.WriteObject_spine(((Ralmetra.Core.Documents.Epub.OPF.spine)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes a site element with id, title and href attributes and no children; each null
        /// string leaves its attribute out.
        /// </summary>
        private void WriteObject_site(Ralmetra.Core.Documents.Epub.OPF.site ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((ob.GetType() != typeof(Ralmetra.Core.Documents.Epub.OPF.site)))
            {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem)
            {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType)
            {
                this.WriteXsiType("site", "http://www.idpf.org/2007/opf");
            }
            this.WriteAttribute("id", "", ob.id);
            this.WriteAttribute("title", "", ob.title);
            this.WriteAttribute("href", "", ob.href);
            if (writeWrappingElem)
            {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes an OPF20tourcontent as its site children only, or forwards a tour instance to
        /// WriteObject_tour, which also writes id and title; other runtime types throw.
        /// </summary>
        private void WriteObject_OPF20tour_content(Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20tourcontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.tour_content", "http://purl.org/dc/terms/");
                }
                if ((ob.site != null))
                {
                    for (int i = 0; (i < ob.site.Length); i = (i + 1))
                    {
                        this.WriteObject_site(ob.site[i], "site", "http://www.idpf.org/2007/opf", false, false, true);
                    }
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.tour)))
            {
                this.WriteObject_tour(((Ralmetra.Core.Documents.Epub.OPF.tour)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes an OPF20tourscontent as its tour children, or forwards a tours instance to
        /// WriteObject_tours, which adds an id attribute; other runtime types throw.
        /// </summary>
        private void WriteObject_OPF20tours_content(Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20tourscontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.tours_content", "http://purl.org/dc/terms/");
                }
                if ((ob.tour != null))
                {
                    for (int i = 0; (i < ob.tour.Length); i = (i + 1))
                    {
                        this.WriteObject_tour(ob.tour[i], "tour", "http://www.idpf.org/2007/opf", false, false, true);
                    }
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.tours)))
            {
                this.WriteObject_tours(((Ralmetra.Core.Documents.Epub.OPF.tours)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes an OPF20guidecontent as its reference children, or forwards a guide instance to
        /// WriteObject_guide, which adds an id attribute; other runtime types throw.
        /// </summary>
        private void WriteObject_OPF20guide_content(Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20guidecontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.guide_content", "http://purl.org/dc/terms/");
                }
                if ((ob.reference != null))
                {
                    for (int i = 0; (i < ob.reference.Length); i = (i + 1))
                    {
                        this.WriteObject_reference(ob.reference[i], "reference", "http://www.idpf.org/2007/opf", false, false, true);
                    }
                }
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.guide)))
            {
                this.WriteObject_guide(((Ralmetra.Core.Documents.Epub.OPF.guide)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
        
        /// <summary>
        /// Writes an OPF20packagecontent as the five sections, or forwards a package instance to
        /// WriteObject_package, which adds version, unique-identifier and id attributes; other
        /// runtime types throw.
        /// </summary>
        private void WriteObject_OPF20package_content(Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
        {
            if ((ob == null))
            {
                if (isNullable)
                {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            System.Type type = ob.GetType();
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.OPF20packagecontent)))
            {
                if (writeWrappingElem)
                {
                    this.WriteStartElement(element, namesp, ob);
                }
                if (needType)
                {
                    this.WriteXsiType("OPF20.package_content", "http://purl.org/dc/terms/");
                }
                // Uses the same fixed section order as WriteObject_package, and a null section is
                // omitted because isNullable is false.
                this.WriteObject_metadata(ob.metadata, "metadata", "http://www.idpf.org/2007/opf", false, false, true);
                this.WriteObject_manifest(ob.manifest, "manifest", "http://www.idpf.org/2007/opf", false, false, true);
                this.WriteObject_spine(ob.spine, "spine", "http://www.idpf.org/2007/opf", false, false, true);
                this.WriteObject_tours(ob.tours, "tours", "http://www.idpf.org/2007/opf", false, false, true);
                this.WriteObject_guide(ob.guide, "guide", "http://www.idpf.org/2007/opf", false, false, true);
                if (writeWrappingElem)
                {
                    this.WriteEndElement(ob);
                }
                return;
            }
            if ((type == typeof(Ralmetra.Core.Documents.Epub.OPF.package)))
            {
                // needType is forced to true, so the forwarded package gets an xsi:type naming
                // package in the OPF namespace.
                this.WriteObject_package(((Ralmetra.Core.Documents.Epub.OPF.package)((object)(ob))), element, namesp, isNullable, true, writeWrappingElem);
                return;
            }
            throw this.CreateUnknownTypeException(ob);
        }
    }
}

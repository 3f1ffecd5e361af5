/*
 * Serializes an Ncx object tree to XML. WriteRoot_Ncx starts the document and passes the root to
 * WriteObject_Ncx, which writes head, docTitle and the navMap. Each navPoint then writes its
 * label, its content and its nested navPoints recursively. Every WriteObject_ method follows one
 * pattern: handle null, reject any runtime type other than its exact declared type, optionally
 * open a wrapping element and write xsi:type, write attributes before child elements, then close.
 * All elements share one namespace, and attributes use an empty namespace.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using Ralmetra.Core.Utils.Html.Epub;
namespace Ralmetra.Core.Utils.Html.Serializers.Ncx {
    
    
    public class GeneratedWriter : System.Xml.Serialization.XmlSerializationWriter {
        
        /// <summary>
        /// Entry point reached through ncxSerializer.Serialize. The root is written with isNullable
        /// true, so a null Ncx produces an ncx element marked xsi:nil rather than nothing.
        /// </summary>
        public void WriteRoot_Ncx(object o) {
            this.WriteStartDocument();
            global::Ralmetra.Core.Utils.Html.Epub.Ncx ob = ((global::Ralmetra.Core.Utils.Html.Epub.Ncx)(o));
            this.TopLevelElement();
            this.WriteObject_Ncx(ob, @"ncx", @"http://www.daisy.org/z3986/2005/ncx/", true, false, true);
        }
        
        private static readonly MethodInfo toBinHexStringMethod = typeof(XmlConvert).GetMethod("ToBinHexString", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(byte[])}, null);
        
        /// <summary>
        /// Parameters shared by every WriteObject_ method: isNullable decides whether null writes a
        /// nil element or nothing, needType adds an xsi:type attribute, and writeWrappingElem
        /// decides whether the object gets its own start and end element or only writes its content
        /// into the caller's element.
        /// </summary>
        private void WriteObject_Ncx(global::Ralmetra.Core.Utils.Html.Epub.Ncx ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            // Types are compared by reference, so a subclass of Ncx is rejected with the base
            // writer's unknown-type exception rather than written as an Ncx.
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                // The same object is passed to the matching WriteEndElement, so the two calls pair
                // up.
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"Ncx", @"http://www.daisy.org/z3986/2005/ncx/");
            }
			// head and docTitle are skipped when null unless needType is set. Even with needType,
			// a null value still writes nothing, because the child call receives isNullable false.
			if (needType || (object)(ob.head) != (object)(null)) {
				this.WriteObject_Head(ob.head, "head", @"http://www.daisy.org/z3986/2005/ncx/", false, false, true);
			}
			if (needType || (object)(ob.docTitle) != (object)(null)) {
	            this.WriteObject_DocTitle(ob.docTitle, @"docTitle", @"http://www.daisy.org/z3986/2005/ncx/", false, false, true);
			}
			// navMap is written only when present, with all its navPoint entries inside one navMap
			// element. Null entries are skipped, because each is written with isNullable false.
			// The element order head, docTitle, navMap follows the order of the calls here.
			if ((object)ob.navMap != (object)null) {
                this.WriteStartElement(@"navMap", @"http://www.daisy.org/z3986/2005/ncx/", ob.navMap);
                for (int gi = 0; (gi < ((global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint[])ob.navMap).Length); gi++) {
                    this.WriteObject_NavPoint(((global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint[])ob.navMap)[gi], @"navPoint", @"http://www.daisy.org/z3986/2005/ncx/", false, false, true);
                }
                this.WriteEndElement(ob.navMap);
            }
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// Writes an empty head element: only the wrapper and the optional xsi:type, with no
        /// content taken from the Head object.
        /// </summary>
        private void WriteObject_Head(global::Ralmetra.Core.Utils.Html.Epub.Ncx.Head ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx.Head)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"Head", @"http://www.daisy.org/z3986/2005/ncx/");
            }
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        private void WriteObject_DocTitle(global::Ralmetra.Core.Utils.Html.Epub.Ncx.DocTitle ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx.DocTitle)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"DocTitle", @"http://www.daisy.org/z3986/2005/ncx/");
            }
            // The title string becomes a text child element inside docTitle.
            this.WriteElementString("text", @"http://www.daisy.org/z3986/2005/ncx/", ob.title);
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        private void WriteObject_NavPoint(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"NavPoint", @"http://www.daisy.org/z3986/2005/ncx/");
            }
            // Attributes must come before child elements, because an XmlWriter cannot add
            // attributes to an element once its content has started.
            this.WriteAttribute(@"id", @"", ob.id);
            this.WriteAttribute(@"playOrder", @"", ob.playOrder);
            this.WriteObject_NavLabel(ob.navLabel, @"navLabel", @"http://www.daisy.org/z3986/2005/ncx/", false, false, true);
            this.WriteObject_Content(ob.content, @"content", @"http://www.daisy.org/z3986/2005/ncx/", false, false, true);
            // Nested navPoints are written directly inside this navPoint, with no wrapper element,
            // recursing to any depth. Unlike the top-level list, a null entry here writes a
            // navPoint marked xsi:nil, because isNullable is true.
            if ((object)ob.navPoints != (object)null) {
                for (int gi = 0; (gi < ((global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint[])ob.navPoints).Length); gi++) {
                    this.WriteObject_NavPoint(((global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint[])ob.navPoints)[gi], @"navPoint", @"http://www.daisy.org/z3986/2005/ncx/", true, false, true);
                }
            }
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        private void WriteObject_NavLabel(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint.NavLabel ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint.NavLabel)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"NavLabel", @"http://www.daisy.org/z3986/2005/ncx/");
            }
            // The label string becomes the text child element of navLabel.
            this.WriteElementString("text", @"http://www.daisy.org/z3986/2005/ncx/", ob.label);
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        private void WriteObject_Content(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint.Content ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem) {
            if ((object)(ob) == null) {
                if (isNullable) {
                    this.WriteNullTagLiteral(element, namesp);
                }
                return;
            }
            if ((object)ob.GetType() != (object)typeof(global::Ralmetra.Core.Utils.Html.Epub.Ncx.NavPoint.Content)) {
                throw this.CreateUnknownTypeException(ob);
            }
            if (writeWrappingElem) {
                this.WriteStartElement(element, namesp, ob);
            }
            if (needType) {
                this.WriteXsiType(@"Content", @"http://www.daisy.org/z3986/2005/ncx/");
            }
            // content carries only its src attribute and has no child elements.
            this.WriteAttribute(@"src", @"", ob.src);
            if (writeWrappingElem) {
                this.WriteEndElement(ob);
            }
        }
        
        /// <summary>
        /// No callbacks are registered; every type is written by the explicit methods above.
        /// </summary>
        protected override void InitCallbacks() {
        }
    }
}

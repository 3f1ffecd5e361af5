/*
 * Reads an NCX navigation document from an XmlReader into an Epub.Ncx object graph, building on
 * XmlSerializationReader. ReadRoot_Ncx first scans forward to the ncx element and checks its
 * namespace. ReadObject_Ncx then walks that element's children and hands docTitle, navMap and head
 * to their own ReadObject_ methods, while navPoint elements recurse for nested entries. Each
 * ReadObject_ method follows one shape: an optional xsi:nil check, an optional xsi:type check,
 * creating the instance, reading attributes, returning early on an empty element, then looping
 * over children until the end tag. All of them share the inherited Reader, expect it on their
 * element's start tag, and leave it past that element.
 */
namespace Ralmetra.Core.Utils.Html.Serializers.Ncx {
    using System;
    using System.Xml.Serialization;


    /// <summary>
    /// Every read goes through the inherited Reader property, so one instance parses one document
    /// at a time and its methods must be called in nesting order.
    /// </summary>
    public class GeneratedReader : System.Xml.Serialization.XmlSerializationReader {
        public GeneratedReader() {
        }
       
        /// <summary>
        /// Static reflection handle for XmlConvert.FromBinHexString(string), looked up once when
        /// the type is initialized.
        /// </summary>
        private static System.Reflection.MethodInfo fromBinHexStringMethod = typeof(System.Xml.XmlConvert).GetMethod("FromBinHexString", new System.Type[] {typeof(string)});
        
        /// <summary>
        /// Ordinary in-document positioning, without the root scan.
        /// </summary>
        System.Xml.XmlNodeType moveToContent(System.Xml.XmlReader reader, string untilNode)
        {
            return moveToContent(reader, untilNode, false);
        }

        /// <summary>
        /// With isRoot, the reader steps forward node by node until it sits on an element whose
        /// local name is ncx in any namespace, or until Read returns false or ReadState becomes
        /// EndOfFile, Error or Closed. The root scan looks for the ncx name itself rather than
        /// reading untilNode.
        /// </summary>
        System.Xml.XmlNodeType moveToContent(System.Xml.XmlReader reader, string untilNode, bool isRoot)
        {
            if (isRoot)
            {
                while ((Reader.NodeType != System.Xml.XmlNodeType.Element || Reader.LocalName != "ncx")
                       && Reader.ReadState != System.Xml.ReadState.EndOfFile
                       && Reader.ReadState != System.Xml.ReadState.Error
                       && Reader.ReadState != System.Xml.ReadState.Closed)
                {
                    // A Read that throws is swallowed. The loop then either tries the next node or
                    // stops because ReadState has turned to Error.
                    try
                    {
                        if (!Reader.Read())
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        var message = ex.Message;
                    }
                }
                // The scan may stop somewhere other than an ncx element, for example at end of
                // file. ReadRoot_Ncx checks this next.
                return reader.NodeType;
            }
            else
            {
                // XmlReader.MoveToContent skips whitespace, comments and processing instructions
                // and returns the type of the next content node.
                return reader.MoveToContent();
            }
        }
        
        /// <remarks/>
        public object ReadRoot_Ncx() {
            moveToContent(Reader, "ncx", isRoot: true);
            // Both the local name and the NCX namespace must match. An ncx element in another
            // namespace, or a scan that found nothing, ends in an exception here.
            if (((Reader.LocalName != "ncx") || (Reader.NamespaceURI != "http://www.daisy.org/z3986/2005/ncx/"))) {
                throw CreateUnknownNodeException();
            }
            // isNullable is true, so a root carrying xsi:nil="true" yields null instead of an
            // object.
            return ReadObject_Ncx(true, true);
        }
        
        /// <remarks/>
        public Epub.Ncx ReadObject_Ncx(bool isNullable, bool checkType) {
            Epub.Ncx o = null;
            // ReadNull consumes an element marked xsi:nil="true". It runs only when the caller
            // allows null.
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                // GetXsiType gives null when there is no xsi:type attribute, so the type check
                // below applies only to a declared type.
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "Ncx") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            // The second argument lets a non-public parameterless constructor be used.
            o = (Epub.Ncx)System.Activator.CreateInstance(typeof(Epub.Ncx), true);
            // These flags take each child kind only once. A second docTitle, navMap or head falls
            // through to UnknownNode.
            bool headFound = false;
            bool docTitleFound = false;
            bool navMapFound = false;
            Reader.MoveToElement();
            // No ncx attribute is stored. Every attribute except namespace declarations goes to
            // UnknownNode.
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                // An empty ncx element is skipped whole, and the object comes back with every
                // child member left at its default.
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                // Each loop body must move the reader past the current node, either through a
                // ReadObject_ call or through UnknownNode. The trailing moveToContent then lands
                // on the next child or the end tag.
                while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        if ((((Reader.LocalName == "docTitle") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (docTitleFound == false))) {
                            docTitleFound = true;
                            o.docTitle = ReadObject_DocTitle(false, true);
                        }
                        else if ((((Reader.LocalName == "navMap") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (navMapFound == false))) {
                            Epub.Ncx.NavPoint[] navMapPoints = null;
                            // If navMap carries xsi:nil="true", ReadNull consumes it and
                            // navMapPoints stays null. The check at 386 then leaves o.navMap
                            // untouched.
                            if ((ReadNull() == false)) {
                                // EnsureArrayIndex on a null array allocates the base class's
                                // starting buffer. navMap therefore never stays null once this
                                // line runs, even when it has no entries.
                                navMapPoints = ((Epub.Ncx.NavPoint[])(EnsureArrayIndex(navMapPoints, 0, typeof(Epub.Ncx.NavPoint))));
                                if (Reader.IsEmptyElement) {
                                    Reader.Skip();
                                    // An empty <navMap/> shrinks the buffer to length 0. With
                                    // isNullable false, o.navMap becomes an empty array rather
                                    // than null.
                                    navMapPoints = ((Epub.Ncx.NavPoint[])(ShrinkArray(navMapPoints, 0, typeof(Epub.Ncx.NavPoint), false)));
                                }
                                else {
                                    System.Int32 cNavMap_0 = 0;
                                    Reader.ReadStartElement();
                                    moveToContent(Reader, null);
                                    while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                                        if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                                            if (((Reader.LocalName == "navPoint") 
                                                        && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/"))) {
                                                // The buffer doubles whenever the index reaches its
                                                // length. With 40 navPoints it starts at 32, grows
                                                // to 64 at index 32, and the ShrinkArray at 383
                                                // trims it to exactly 40.
                                                navMapPoints = ((Epub.Ncx.NavPoint[])(EnsureArrayIndex(navMapPoints, cNavMap_0, typeof(Epub.Ncx.NavPoint))));
                                                // Top-level entries are read with isNullable false,
                                                // so xsi:nil on them is not treated as null here.
                                                navMapPoints[cNavMap_0] = ReadObject_NavPoint(false, true);
                                                cNavMap_0++;
                                            }
                                            else {
                                                // navMap children other than navPoint are passed to
                                                // UnknownNode with no target object.
                                                UnknownNode(((object)(null)));
                                            }
                                        }
                                        else {
                                            UnknownNode(((object)(null)));
                                        }
                                        moveToContent(Reader, null);
                                    }
                                    ReadEndElement();
                                    navMapPoints = ((Epub.Ncx.NavPoint[])(ShrinkArray(navMapPoints, cNavMap_0, typeof(Epub.Ncx.NavPoint), false)));
                                }
                            }
                            if ((navMapPoints != null)) {
                                o.navMap = navMapPoints;
                            }
                            // The flag is set even when navMap was nil or empty, so any later
                            // navMap element is handed to UnknownNode.
                            navMapFound = true;
                        }
                        else if ((((Reader.LocalName == "head") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (headFound == false))) {
                            headFound = true;
                            // head is read for completeness, but ReadObject_Head stores none of
                            // its content.
                            o.head = ReadObject_Head(false, true);
                        }
                        else {
                            UnknownNode(((object)(o)));
                        }
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                // Consumes the </ncx> end tag, which leaves the reader past the root.
                ReadEndElement();
            }
            return o;
        }

        /// <remarks/>
        public Epub.Ncx.DocTitle ReadObject_DocTitle(bool isNullable, bool checkType) {
            Epub.Ncx.DocTitle o = null;
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "DocTitle") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            o = (Epub.Ncx.DocTitle)System.Activator.CreateInstance(typeof(Epub.Ncx.DocTitle), true);
            System.Boolean readTitle;
            readTitle = false;
            Reader.MoveToElement();
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        // Only the first text child sets the title. Any later text element goes to
                        // UnknownNode.
                        if ((((Reader.LocalName == "text") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (readTitle == false))) {
                            readTitle = true;
                            // ReadInnerXml returns the raw markup between the tags and moves past
                            // the closing tag. For <text>A &amp; B</text>, title becomes "A &amp;
                            // B" with the entity still escaped.
                            String inner = Reader.ReadInnerXml();
                            o.title = inner;
                        }
                        else {
                            UnknownNode(((object)(o)));
                        }
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                ReadEndElement();
            }
            return o;
        }

        /// <remarks/>
        public Epub.Ncx.NavPoint ReadObject_NavPoint(bool isNullable, bool checkType) {
            Epub.Ncx.NavPoint o = null;
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "NavPoint") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            o = (Epub.Ncx.NavPoint)System.Activator.CreateInstance(typeof(Epub.Ncx.NavPoint), true);
            System.Boolean navLabelFound = false;
            bool contentFound = false;
            bool navPointFound = false;
            Epub.Ncx.NavPoint[] childNavPoints = null;
            int cNavPoint = 0;
            Reader.MoveToElement();
            while (Reader.MoveToNextAttribute()) {
                // id and playOrder count only when they have no namespace. Both are stored as raw
                // strings, with no numeric parsing of playOrder.
                if (((Reader.LocalName == "id") 
                            && (Reader.NamespaceURI == ""))) {
                    o.id = Reader.Value;
                }
                else if (((Reader.LocalName == "playOrder") 
                            && (Reader.NamespaceURI == ""))) {
                    o.playOrder = Reader.Value;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                // A self-closing navPoint returns with navLabel, content and navPoints all left at
                // their defaults.
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                while (Reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                    if (Reader.NodeType == System.Xml.XmlNodeType.Element) {
                        if (((Reader.LocalName == "navLabel") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (navLabelFound == false)) {
                            navLabelFound = true;
                            o.navLabel = ReadObject_NavLabel(false, true);
                        }
                        else if (((Reader.LocalName == "navPoint") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (navPointFound == false)) {
                            // Shares the doubling buffer scheme used for navMap, keyed by
                            // cNavPoint.
                            childNavPoints = ((Epub.Ncx.NavPoint[])(EnsureArrayIndex(childNavPoints, cNavPoint, typeof(Epub.Ncx.NavPoint))));
                            // Recursion reads nested points with isNullable true. A child marked
                            // xsi:nil="true" becomes a null entry in the array.
                            childNavPoints[cNavPoint] = ReadObject_NavPoint(true, true);
                            cNavPoint++;
                        }
                        else if (((Reader.LocalName == "content") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (contentFound == false)) {
                            contentFound = true;
                            // Only the first content child is kept, and its src attribute gives
                            // the point's target.
                            o.content = ReadObject_Content(false, true);
                        }
                        else {
                            UnknownNode(((object)(o)));
                        }
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                // With isNullable true and no child navPoints, the never-allocated buffer stays
                // null, so leaf points get navPoints == null. With 3 children, the 32-slot buffer
                // is trimmed to length 3.
                childNavPoints = ((Epub.Ncx.NavPoint[])(ShrinkArray(childNavPoints, cNavPoint, typeof(Epub.Ncx.NavPoint), true)));
                o.navPoints = childNavPoints;
                // The array is finished before the end tag is consumed, and the reader then moves
                // past </navPoint>.
                ReadEndElement();
            }
            return o;
        }
    
        /// <remarks/>
        public Epub.Ncx.Head ReadObject_Head(bool isNullable, bool checkType) {
            Epub.Ncx.Head o = null;
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "Head") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            o = (Epub.Ncx.Head)System.Activator.CreateInstance(typeof(Epub.Ncx.Head), true);
            Reader.MoveToElement();
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                // Head keeps nothing. Every child, including meta elements, is passed to
                // UnknownNode and dropped from the result.
                while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        UnknownNode(((object)(o)));
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                ReadEndElement();
            }
            return o;
        }

        /// <remarks/>
        public Epub.Ncx.NavPoint.NavLabel ReadObject_NavLabel(bool isNullable, bool checkType) {
            Epub.Ncx.NavPoint.NavLabel o = null;
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "NavLabel") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            o = (Epub.Ncx.NavPoint.NavLabel)System.Activator.CreateInstance(typeof(Epub.Ncx.NavPoint.NavLabel), true);
            System.Boolean readLabel;
            readLabel = false;
            Reader.MoveToElement();
            while (Reader.MoveToNextAttribute()) {
                if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        if ((((Reader.LocalName == "text") 
                                    && (Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")) 
                                    && (readLabel == false))) {
                            readLabel = true;
                            String inner = Reader.ReadInnerXml();
                            // Mirrors the DocTitle text handling. Only the first text child
                            // counts, and it is kept as raw inner XML.
                            o.label = inner;
                        }
                        else {
                            UnknownNode(((object)(o)));
                        }
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                ReadEndElement();
            }
            return o;
        }
    
        /// <remarks/>
        public Epub.Ncx.NavPoint.Content ReadObject_Content(bool isNullable, bool checkType) {
            Epub.Ncx.NavPoint.Content o = null;
            if ((isNullable && ReadNull())) {
                return null;
            }
            if (checkType) {
                System.Xml.XmlQualifiedName t = GetXsiType();
                if ((t != null)) {
                    if (((t.Name != "Content") 
                                || (t.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))) {
                        throw CreateUnknownTypeException(t);
                    }
                }
            }
            o = (Epub.Ncx.NavPoint.Content)System.Activator.CreateInstance(typeof(Epub.Ncx.NavPoint.Content), true);
            Reader.MoveToElement();
            while (Reader.MoveToNextAttribute()) {
                // src is the only attribute stored, again only when it has no namespace.
                if (((Reader.LocalName == "src") 
                            && (Reader.NamespaceURI == ""))) {
                    o.src = Reader.Value;
                }
                else if (!IsXmlnsAttribute(Reader.Name)) {
                    UnknownNode(((object)(o)));
                }
            }
            Reader.MoveToElement();
            {
                Reader.MoveToElement();
                if (Reader.IsEmptyElement) {
                    Reader.Skip();
                    return o;
                }
                Reader.ReadStartElement();
                moveToContent(Reader, null);
                // A content element's children and text are all passed to UnknownNode, so only src
                // survives.
                while ((Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                    if ((Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                        UnknownNode(((object)(o)));
                    }
                    else {
                        UnknownNode(((object)(o)));
                    }
                    moveToContent(Reader, null);
                }
                ReadEndElement();
            }
            return o;
        }
        
        /// <summary>
        /// Required by the abstract base class. No callbacks are registered, and the settings value
        /// is only read into a local.
        /// </summary>
        protected override void InitCallbacks() {
            System.Xml.XmlReaderSettings settings = Reader.Settings;
        }
        
        /// <summary>
        /// No name table IDs are set up here, so every name check above is a plain string
        /// comparison on LocalName and NamespaceURI.
        /// </summary>
        protected override void InitIDs() {
            System.Xml.XmlReaderSettings settings = Reader.Settings;
        }
    }
}

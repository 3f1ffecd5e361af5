/*
 * Holds the metadata section of an ePub package. The parsing constructor walks parser chunks once:
 * open tags create creator, contributor, identifier and date entries that the following text chunk
 * completes, while name/content meta tags, property meta tags, links and other dc-prefixed tags go
 * to their own collections. Read accessors return new or filtered arrays of these lists, and
 * Author and Translator merge several values into one comma-separated string. Save writes the
 * collections back as an OPF metadata block in a fixed order, while Serialize and the BinaryReader
 * constructor store and restore part of the fields in one shared order.
 */
using Ralmetra.Core.Epub.Meta;
using Majestic12;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xplat.Linq;

namespace Ralmetra.Core.Epub
{
    /// <summary>
    /// Manages content of metadata tag.
    /// <para>
    /// Majority of read methods will return null if tag was not found in the document.
    /// </para>
    /// </summary>
    /// <example>
    /// <code>
    /// Metadata m = doc.Metadata;
    /// string title = m.Title;
    /// string authors = m.Author;
    /// </code>
    /// </example>
    public class Metadata
    {
        #region Constants

        private const string EVENT_TYPE = "event";
        /// <summary>
        /// Compared case-insensitively with a meta tag's name attribute; a match copies the tag's
        /// content into Cover as well as into the meta dictionary.
        /// </summary>
        internal const string KEY_COVER = "cover";
        /// <summary>
        /// Opening tag written by Save; it declares the dc and opf prefixes used by child tags that
        /// Save emits, such as dc:title.
        /// </summary>
        private const string METADATA_START = "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:opf=\"http://www.idpf.org/2007/opf\">";

        #endregion

        private readonly List<EpubCreator> creators = new List<EpubCreator>();
        private List<EpubContributor> contributors = new List<EpubContributor>();
        private readonly List<EpubIdentifier> identifiers = new List<EpubIdentifier>();
        private readonly List<EpubDate> dates = new List<EpubDate>();
        /// <summary>
        /// Name/content pairs from meta tags that have a name attribute; keys use the default
        /// case-sensitive comparer and a repeated name keeps the last content read.
        /// </summary>
        private readonly Dictionary<string, string> meta = new Dictionary<string, string>();
        /// <summary>
        /// Meta tags without a name attribute, keyed by their property attribute, with the trimmed
        /// text between the tags as value.
        /// </summary>
        private readonly Dictionary<string, string> propertyMeta = new Dictionary<string, string>();
        private readonly List<Link> links = new List<Link>();
        /// <summary>
        /// Other dc-prefixed tags, each kept as its cloned opening chunk plus text so Save can
        /// write it back.
        /// </summary>
        private readonly List<UnknownMetaEntry> unknownEntries = new List<UnknownMetaEntry>();

        #region Public interface

        /// <summary>
        /// Gets all creators.
        /// </summary>
        public EpubCreator[] GetCreators()
        {
            return creators.ToArray();
        }

        /// <summary>
        /// Gets all authors.
        /// </summary>
        public EpubCreator[] GetAuthors()
        {
            // Keeps only creators whose parsed role is CreatorRole.AUTHOR; creators with any other
            // role are left out.
            return creators.Where(a => a.Type == CreatorRole.AUTHOR).ToArray();
        }

        /// <summary>
        /// Gets all authors.
        /// <para>In case of multiple values, values are merged and separated with comma.</para>
        /// </summary>
        public string Author
        {
            get
            {
                var items = GetAuthors();
                return GetSingleValue<EpubCreator, CreatorRole>(items);
            }
        }

        /// <summary>
        /// Merges the Value of each item into one string: no items give string.Empty, one item
        /// gives its value as is, and more items are joined with ", ". For values "A" and "B" the
        /// builder holds "A, B, " and removing the last two characters leaves "A, B".
        /// </summary>
        private string GetSingleValue<T, K>(T[] items) where T : AbstractMetaTag<K>
        {
            if (items.Length == 0) { return string.Empty; }
            else if (items.Length == 1)
            {
                return items[0].Value;
            }
            else
            {
                var sb = new StringBuilder();
                foreach (var item in items)
                {
                    sb.AppendFormat("{0}, ", item.Value);
                }
                // Drops the trailing ", " added after the last item; this branch always has at
                // least two items, so the builder holds at least those two characters.
                sb.Remove(sb.Length - 2, 2);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets all contributors.
        /// </summary>
        public EpubContributor[] GetContributors()
        {
            return contributors.ToArray();
        }

        /// <summary>
        /// Gets all translators.
        /// </summary>
        public EpubContributor[] GetTranslators()
        {
            // Filters by the contributor role parsed from the tag; each call builds a new array.
            return contributors.Where(c => c.Type == Contributor.TRANSLATOR).ToArray();        
        }
        
        /// <summary>
        /// Gets all editors.
        /// </summary>
        public EpubContributor[] GetEditors()
        {
            return contributors.Where(c => c.Type == Contributor.EDITOR).ToArray();
        }

        /// <summary>
        ///  Gets all translators.
        ///  <para>In case of multiple values, values are merged and separated with comma.</para>
        /// </summary>
        public string Translator
        {
            get
            {
                var items = GetTranslators();
                return GetSingleValue<EpubContributor, Contributor>(items);
            }
        }

        /// <summary>
        /// Gets/sets version of ePub document depending on parsing method.
        /// </summary>
        public string Version {get;set;}

        /// <summary>
        /// Gets/sets title.
        /// </summary>
        public string Title {get;set;}

        /// <summary>
        /// Gets/sets name of file with cover.
        /// </summary>
        public string Cover {get;set;}

        /// <summary>
        /// Gets/sets name of publisher.
        /// </summary>
        public string Publisher {get;set;}

        /// <summary>
        /// Gets/sets language name.
        /// </summary>
        public string Language {get;set;}

        /// <summary>
        /// Gets all identifiers identifying particular book.
        /// </summary>
        public EpubIdentifier[] GetIdentifiers()
        {
            return identifiers.ToArray();
        }

        /// <summary>
        /// Gets value of currently identifiable unique identifier.
        /// </summary>
        /// <returns></returns>
        public string GetUniqueId()
        {
            // Returns null when the book has no identifiers; otherwise prefers a UUID-typed
            // identifier, then an ISBN, then the first identifier in document order.
            if (identifiers.Count == 0) { return null; }
            // The ?.Value gives null both when no UUID identifier exists and when the first UUID
            // identifier has no value, and either case falls through to the ISBN lookup.
            var uid = identifiers.FirstOrDefault(i => i.Type == Identifier.UUID)?.Value;
            if (uid == null) { uid = identifiers.FirstOrDefault(i => i.Type == Identifier.ISBN)?.Value; }
            // Last fallback; it can still be null when the first identifier received no text.
            if (uid == null) { uid = identifiers[0].Value; }
            return uid;
        }

        /// <summary>
        /// Gets value of ID field of unique identifier in particular book.
        /// </summary>
        /// <returns></returns>
        internal string GetUniqueIdTagId()
        {
            // Same priority as GetUniqueId, but applied to the id attribute, so a UUID identifier
            // without an id is passed over; the two methods can therefore settle on different
            // identifiers.
            if (identifiers.Count == 0) { return null; }
            var uid = identifiers.FirstOrDefault(i => i.Type == Identifier.UUID)?.Id;
            if (uid == null) { uid = identifiers.FirstOrDefault(i => i.Type == Identifier.ISBN)?.Id; }
            if (uid == null) { uid = identifiers[0].Id; }
            return uid;
        }

        /// <summary>
        /// Gets all events/dates.
        /// </summary>
        public EpubDate[] GetEvents()
        {
            return dates.ToArray();
        }

        /// <summary>
        /// Gets arbitrary meta-element's value.
        /// <para>Not all meta-elements are recognized by parser. This method does not offer standard conversion or validation.</para>
        /// </summary>
        /// <param name="name">Name of arbitrary meta-tag</param>
        /// <returns>Value of arbitrary meta-tag</returns>
        public string GetMeta(string name)
        {
            // Returns null for a name that was never parsed; the lookup is case-sensitive, unlike
            // the cover match in the parser.
            if (!meta.ContainsKey(name)) { return null; }
            return meta[name];
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Reads chunks until a closing metadata tag, with the ns prefix or without one, or until
        /// the input ends. Open tags set a pending target (a current entry or a flag), and the next
        /// text chunk goes to the first pending target in a fixed order; a target stays pending
        /// until some text chunk consumes it.
        /// </summary>
        internal Metadata(HTMLparser parser, string ns)
        {
            HTMLchunk chunk = null;
            bool title = false, publisher = false, language = false;
            EpubCreator currentCreator = null;
            EpubContributor currentContributor = null;
            EpubIdentifier currentIdentifier = null;
            EpubDate currentEvent = null;
            string nextMetaProperty = null;
            UnknownMetaEntry nextUnknownEntry = null;
            while((chunk = parser.ParseNext()) != null)
            {
                switch (chunk.oType)
                {
                    case HTMLchunkType.OpenTag:
                        switch (chunk.sTag)
                        {
                            case "dc:creator":
                                // Each dc:creator starts a new entry that the next text chunk
                                // completes; the entry is added to the list at once, so a creator
                                // that never gets text stays in the list without a value set here.
                                currentCreator = new EpubCreator(chunk.GetAttributeValueIgnoreNs(ParserUtils.OPF_ATR_ROLE), chunk.CloneChunk());                               
                                creators.Add(currentCreator);                                
                                break;
                            case "dc:contributor":
                                currentContributor = new EpubContributor(chunk.GetAttributeValueIgnoreNs(ParserUtils.OPF_ATR_ROLE), chunk.CloneChunk());
                                contributors.Add(currentContributor);
                                break;
                            case "dc:title":
                                title = true;
                                break;
                            case "dc:identifier":
                                currentIdentifier = new EpubIdentifier(chunk.GetAttributeValueIgnoreNs(ParserUtils.OPF_ATR_SCHEME), 
                                    chunk.GetAttributeValueIgnoreNs(ParserUtils.META_ATR_ID), chunk.CloneChunk());
                                identifiers.Add(currentIdentifier);
                                // A self-closing identifier has no text of its own, so it is not
                                // left pending; otherwise the next text chunk, possibly from a
                                // later tag, would become its value.
                                if (chunk.IsInstantCloseTag()) { currentIdentifier = null; }
                                break;
                            case "dc:date":
                                // The event attribute is looked up under the literal name held in
                                // EVENT_TYPE.
                                currentEvent = new EpubDate(chunk.GetAttributeValueIgnoreNs(EVENT_TYPE), chunk.CloneChunk());
                                dates.Add(currentEvent);
                                if (chunk.IsInstantCloseTag()) { currentEvent = null; }
                                break;
                            case "dc:publisher":
                                publisher = true;
                                break;
                            case "dc:language":
                                language = true;
                                break;
                            case "link":
                                // Only an unprefixed link tag reaches this case; the whole chunk
                                // is handed to Link.
                                links.Add(new Link(chunk));
                                break;
                            default:
                                var name = chunk.GetNameWithoutNamespace();
                                // Any meta tag, prefixed or not, is handled here; other tags in
                                // the dc namespace become unknown entries, and all remaining tags
                                // are ignored.
                                if ("meta".Equals(name, StringComparison.OrdinalIgnoreCase))
                                {
                                    var metaName = chunk.GetAttributeValue("name");
                                    if (!string.IsNullOrEmpty(metaName))
                                    {
                                        var metaContent = chunk.GetAttributeValue("content");
                                        meta[metaName] = metaContent;
                                        if (metaName.Equals(KEY_COVER, StringComparison.OrdinalIgnoreCase))
                                        {
                                            Cover = metaContent;
                                        }
                                    }
                                    else
                                    {
                                        // A meta tag without a name is treated as a property meta
                                        // whose value is the next text chunk; a missing property
                                        // leaves nothing pending.
                                        nextMetaProperty = chunk.GetAttributeValue("property");
                                    }
                                }
                                else if ("dc".Equals(chunk.GetNamespace(), StringComparison.OrdinalIgnoreCase))
                                {
                                    // Other dc tags, for example dc:subject, are kept as raw
                                    // entries that the next close tag finishes.
                                    nextUnknownEntry = new UnknownMetaEntry() { OpenChunk = chunk.CloneChunk() };
                                }
                                break;
                        }
                        break;
                    // Only one target takes each text chunk, and the order of checks decides which
                    // one when several are pending: creator before title, title before identifier,
                    // and so on down to the unknown entry.
                    case HTMLchunkType.Text:
                        if (currentCreator != null)
                        {
                            currentCreator.Value = chunk.oHTML;
                            currentCreator = null;
                        }
                        else if (title)
                        {
                            Title = chunk.oHTML.Trim();
                            title = false;
                        }
                        else if (currentIdentifier != null)
                        {
                            currentIdentifier.Value = chunk.oHTML.Trim();
                            currentIdentifier = null;
                        }
                        else if (currentEvent != null)
                        {
                            currentEvent.Value = chunk.oHTML.Trim();
                            currentEvent = null;
                        }
                        else if (currentContributor != null)
                        {
                            currentContributor.Value = chunk.oHTML.Trim();
                            currentContributor = null;
                        }
                        else if (language)
                        {
                            Language = chunk.oHTML.Trim();
                            language = false;
                        }                        
                        else if (publisher)
                        {
                            Publisher = chunk.oHTML.Trim();
                            publisher = false;
                        }
                        else if (!string.IsNullOrEmpty(nextMetaProperty))
                        {                            
                            propertyMeta[nextMetaProperty] = chunk.oHTML.Trim();
                            nextMetaProperty = null;
                        }
                        else if (nextUnknownEntry != null)
                        {
                            // Unlike the other targets, the unknown entry is not cleared here, so
                            // a second text chunk before the close tag replaces the first.
                            nextUnknownEntry.Text = chunk.oHTML.Trim();
                        }
                        break;
                    case HTMLchunkType.CloseTag:
                        // Any close tag finishes the pending unknown entry; entries with neither
                        // text nor attributes are dropped.
                        if (nextUnknownEntry!=null && !nextUnknownEntry.IsEmpty) { unknownEntries.Add(nextUnknownEntry); }
                        nextUnknownEntry = null;
                        // The first test compares the full tag name with the ns prefix, the second
                        // only the local part, so a bare or differently prefixed metadata close
                        // tag also ends parsing.
                        if (chunk.sTag.Equals(ns + "metadata")) { return; }
                        else if (chunk.GetNameWithoutNamespace().Equals("metadata")) { return; }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the metadata block with no indentation.
        /// </summary>
        internal void Save(StringBuilder sb) { Save(sb, 0); }

        /// <summary>
        /// Used only by Clone, which fills the fields itself.
        /// </summary>
        private Metadata()
        {

        }

        /// <summary>
        /// Builds a Metadata with new lists and dictionaries holding the same entries. The creator,
        /// contributor, date, identifier and unknown-entry objects are shared with the source, so
        /// changing an entry's Value shows in both, while adding or removing entries affects only
        /// one.
        /// </summary>
        internal Metadata Clone()
        {
            var newMeta = new Metadata() { Language = Language, Publisher = Publisher, Title = Title };
            newMeta.contributors.AddRange(contributors);
            newMeta.creators.AddRange(creators);
            newMeta.dates.AddRange(dates);
            newMeta.identifiers.AddRange(identifiers);
            foreach (var m in meta)
            {
                newMeta.meta[m.Key] = m.Value;
            }
            foreach (var m in propertyMeta)
            {
                newMeta.propertyMeta[m.Key] = m.Value;
            }
            newMeta.links.AddRange(links);
            newMeta.Version = Version;
            newMeta.unknownEntries.AddRange(unknownEntries);
            return newMeta;
        }

        /// <summary>
        /// Emits the opening tag, then title, language and publisher when non-empty, then each
        /// collection in a fixed order: creators, contributors, dates, identifiers, name meta,
        /// property meta, links and unknown entries. Every child starts one tab deeper than the
        /// block itself.
        /// </summary>
        internal void Save(StringBuilder sb, int indentLevel)
        {
            MakeIndent(sb, indentLevel);
            sb.AppendLine(METADATA_START);

            if (!string.IsNullOrEmpty(Title)) { SaveTag(sb, indentLevel + 1, ParserUtils.META_TITLE, Title); }
            if (!string.IsNullOrEmpty(Language)) { SaveTag(sb, indentLevel + 1, ParserUtils.META_LANGUAGE, Language); }
            if (!string.IsNullOrEmpty(Publisher)) { SaveTag(sb, indentLevel + 1, ParserUtils.META_PUBLISHER, Publisher); }

            foreach (var c in creators)
            {
                MakeIndent(sb, indentLevel + 1);
                c.Save(sb);
            }
            foreach (var c in contributors)
            {
                MakeIndent(sb, indentLevel + 1);
                c.Save(sb);
            }
            foreach (var c in dates)
            {
                MakeIndent(sb, indentLevel + 1);
                c.Save(sb);
            }
            foreach (var c in identifiers)
            {
                MakeIndent(sb, indentLevel + 1);
                c.Save(sb);
            }            
            // A cover read from a meta tag is written through this loop, since the parser stores
            // it in meta as well as in Cover.
            foreach (var m in meta)
            {
                MakeIndent(sb, indentLevel + 1);
                sb.Append('<').Append(ParserUtils.META_TAG);
                sb.AppendFormat(" {0}=\"{1}\"",ParserUtils.META_ATR_NAME,m.Key);
                sb.AppendFormat(" {0}=\"{1}\"", ParserUtils.META_ATR_CONTENT, m.Value);                
                sb.AppendLine("/>");
            }
            foreach (var m in propertyMeta)
            {
                MakeIndent(sb, indentLevel + 1);
                sb.Append('<').Append(ParserUtils.META_TAG);
                // Property meta is written as an element with text content, the same shape the
                // parser reads it from.
                sb.AppendFormat(" {0}=\"{1}\">", "property", m.Key);
                sb.Append(m.Value);
                sb.AppendFormat("</{0}>", ParserUtils.META_TAG).AppendLine();
            }
            foreach (var l in links)
            {
                MakeIndent(sb, indentLevel + 1);
                l.Save(sb);
            }
            foreach(var e in unknownEntries)
            {
                MakeIndent(sb, indentLevel + 1);
                e.Save(sb);
            }
            MakeIndent(sb, indentLevel);
            sb.AppendLine("</metadata>");
        }

        /// <summary>
        /// Writes one indented element with text content, for example
        /// &lt;dc:title&gt;Value&lt;/dc:title&gt;, followed by a newline.
        /// </summary>
        private void SaveTag(StringBuilder sb, int indentLevel, string name, string value)
        {
            MakeIndent(sb, indentLevel);
            sb.AppendFormat("<{0}>", name);
            sb.Append(value);
            sb.AppendFormat("</{0}>", name);
            sb.AppendLine();
        }

        /// <summary>
        /// Appends one tab per level; a level of zero or less appends nothing.
        /// </summary>
        private void MakeIndent(StringBuilder sb, int level)
        {
            for (var i = 0; i < level; i++)
            {
                sb.Append('\t');
            }
        }

        /// <summary>
        /// Writes each collection as an Int32 count followed by its entries, then the four simple
        /// strings. The BinaryReader constructor reads back in exactly this order, so the two must
        /// change together. Version, property meta, links and unknown entries are not part of this
        /// form.
        /// </summary>
        internal void Serialize(BinaryWriter writer)
        {
            // contributors
            writer.Write(contributors.Count);
            foreach (var c in contributors)
            {
                c.Serialize(writer);
            }
            // creators
            writer.Write(creators.Count);
            foreach (var c in creators)
            {
                c.Serialize(writer);
            }
            // dates
            writer.Write(dates.Count);
            foreach (var c in dates)
            {
                c.Serialize(writer);
            }
            // identifiers
            writer.Write(identifiers.Count);
            foreach (var c in identifiers)
            {
                c.Serialize(writer);
            }
            // meta
            writer.Write(meta.Count);
            foreach (var m in meta)
            {
                // Strings go through SerializerUtil, where null and empty both become a zero
                // length and are read back as null.
                writer.Serialize(m.Key);
                writer.Serialize(m.Value);
            }

            // others
            writer.Serialize(Cover);
            writer.Serialize(Publisher);
            writer.Serialize(Title);
            writer.Serialize(Language);
        }

        /// <summary>
        /// Restores the fields in the order Serialize wrote them; property meta, links and unknown
        /// entries stay empty and Version stays null.
        /// </summary>
        internal Metadata(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                contributors.Add(new EpubContributor(reader));
            }
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                creators.Add(new EpubCreator(reader));
            }
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                dates.Add(new EpubDate(reader));
            }
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                identifiers.Add(new EpubIdentifier(reader));
            }
            count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var name = reader.DeserializeString();
                var value = reader.DeserializeString();
                meta[name] = value;
            }
            Cover = reader.DeserializeString();
            Publisher = reader.DeserializeString();
            Title = reader.DeserializeString();
            Language = reader.DeserializeString();
        }

        /// <summary>
        /// Holds a dc-prefixed tag the parser has no field for: the cloned open chunk and the last
        /// text read before the next close tag.
        /// </summary>
        class UnknownMetaEntry
        {
            public HTMLchunk OpenChunk { get; set; }
            public string Text { get; set; }

            public bool IsEmpty
            {
                get
                {
                    // Counts as empty only when there is no text and either no open chunk or one
                    // without attributes; the parser does not add such entries.
                    return string.IsNullOrEmpty(Text) && (OpenChunk == null || !OpenChunk.HasAnyParams());
                }
            }

            public void Save(StringBuilder sb)
            {
                // Regenerates the opening tag from the chunk, then writes the text and a closing
                // tag built from the same tag name.
                OpenChunk.GenerateHTML(sb);
                sb.Append(Text);
                sb.Append("</").Append(OpenChunk.sTag).Append('>').AppendLine();
            }
        }

        #endregion
    }
}

/*
 * Gathers the tag and attribute names used for ePub container, package, metadata and NCX
 * documents, builds a Majestic12 parser set up for those documents, and adds length-prefixed UTF-8
 * string helpers for BinaryWriter and BinaryReader. CreateEpubStructureParser registers part of
 * the constants with the parser, while Metadata.Save also writes several metadata constants as tag
 * and attribute names. The two SerializerUtil methods must stay symmetric, since Metadata's binary
 * form depends on them.
 */
using Majestic12;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Epub
{
    public static class ParserUtils
    {
        #region ePub

        #region container

        internal const string CONTAINER = "container";
        internal const string CONTAINER_ROOTFILES = "rootfiles";
        internal const string CONTAINER_ROOTFILE = "rootfile";
        internal const string CONTAINER_ATR_FULL_PATH = "full-path";

        #endregion

        #region package

        internal const string CONTENT_PACKAGE = "package";
        internal const string CONTENT_META = "metadata";
        internal const string CONTENT_MANIFEST = "manifest";
        internal const string CONTENT_ITEM = "item";
        internal const string CONTENT_ATR_ID = "id";
        internal const string CONTENT_ATR_HREF = "href";
        internal const string CONTENT_ATR_TYPE = "media-type";
        internal const string CONTENT_SPINE = "spine";
        internal const string CONTENT_ATR_TOC = "toc";
        internal const string CONTENT_ITEMREF = "itemref";
        internal const string CONTENT_ATR_IDREF = "idref";
        internal const string CONTENT_GUIDE = "guide";
        internal const string CONTENT_REFERENCE = "reference";
        internal const string CONTENT_REFERENCE_TYPE = "type";
        internal const string CONTENT_REFERENCE_TITLE = "title";

        #endregion

        #region ncx

        internal const string NCX_POINT = "navpoint";
        internal const string NCX_ATR_ID = "id";
        internal const string NCX_ATR_ORDER = "playorder";
        internal const string NCX_TEXT = "text";
        internal const string NCX_CONTENT = "content";
        internal const string NCX_ATR_SRC = "src";

        #endregion

        #region opf

        /// <summary>
        /// Includes the trailing colon, so it can be put straight in front of a local tag name.
        /// </summary>
        internal const string DEFAULT_OPF_NAMESPACE = "opf:";
        internal const string OPF_ATR_ROLE = "role";
        internal const string OPF_ATR_EVENT = "event";
        internal const string OPF_ATR_SCHEME = "scheme";

        #endregion

        #region metadata

        /// <summary>
        /// Metadata.Save writes META_TITLE, META_LANGUAGE, META_PUBLISHER, META_TAG, META_ATR_NAME
        /// and META_ATR_CONTENT as tag and attribute names, so changing them changes the OPF it
        /// writes.
        /// </summary>
        internal const string META_IDENTIFIER = "dc:identifier";
        internal const string META_ATR_ID = "id";
        internal const string META_TITLE = "dc:title";
        internal const string META_CREATOR = "dc:creator";
        internal const string META_CONTRIBUTOR = "dc:contributor";
        internal const string META_DATE = "dc:date";
        internal const string META_PUBLISHER = "dc:publisher";
        internal const string META_LANGUAGE = "dc:language";
        internal const string META_TAG = "meta";
        internal const string META_ATR_NAME = "name";
        internal const string META_ATR_CONTENT = "content";

        #endregion

        #endregion

        #region Metadata

        internal const string COVER = "cover";

        #endregion

        public static HTMLparser CreateEpubStructureParser()
        {
            // Each ParserTagData pairs a tag name with its attribute names as one comma-separated
            // string, such as "id,href,media-type" for item; an empty string lists none.
            var parser = new HTMLparser(new List<ParserTagData>()
            {
                #region ePub

                #region container

                new ParserTagData(CONTAINER,string.Empty),
                new ParserTagData(CONTAINER_ROOTFILES,string.Empty),
                new ParserTagData(CONTAINER_ROOTFILE,CONTAINER_ATR_FULL_PATH),

                #endregion

                #region package

                new ParserTagData(CONTENT_PACKAGE,string.Empty),

                new ParserTagData(CONTENT_META,string.Empty),
                new ParserTagData(CONTENT_MANIFEST,string.Empty),
                new ParserTagData(CONTENT_ITEM,
                    string.Format("{0},{1},{2}",CONTENT_ATR_ID,CONTENT_ATR_HREF,CONTENT_ATR_TYPE )),
                new ParserTagData(CONTENT_SPINE,CONTENT_ATR_TOC),
                new ParserTagData(CONTENT_ITEMREF,CONTENT_ATR_IDREF),
                new ParserTagData(CONTENT_GUIDE,string.Empty),
                new ParserTagData(CONTENT_REFERENCE,String.Format("{0},{1}",CONTENT_REFERENCE_TYPE,CONTENT_ATR_HREF)),

                #endregion

                #region metadata

                new ParserTagData(META_IDENTIFIER, string.Format("{0},{1}",META_ATR_ID,OPF_ATR_SCHEME)),
                new ParserTagData(META_TITLE, string.Empty),
                new ParserTagData(META_CREATOR,OPF_ATR_ROLE),
                new ParserTagData(META_TAG, string.Format("{0},{1}",META_ATR_NAME,META_ATR_CONTENT)),
                new ParserTagData(META_DATE, OPF_ATR_EVENT),

                #endregion

                #region ncx

                new ParserTagData(NCX_POINT,string.Format("{0},{1}",NCX_ATR_ID,NCX_ATR_ORDER)),
                new ParserTagData(NCX_TEXT,string.Empty),
                new ParserTagData(NCX_CONTENT,NCX_ATR_SRC),

                #endregion

                #endregion

            });

            // Comments and scripts are not kept, whitespace before tags is not compressed, and raw
            // HTML is kept with each chunk.
            parser.bAutoExtractBetweenTagsOnly = false;
            parser.bAutoKeepComments = false;
            parser.bAutoKeepScripts = false;
            parser.bCompressWhiteSpaceBeforeTag = false;
            parser.bKeepRawHTML = true;
            parser.bEnableHeuristics = true;
            parser.SetChunkHashMode(false);
            // Input is decoded as UTF-8.
            parser.SetEncoding(Encoding.UTF8);
            return parser;
        }

    }

    internal static class SerializerUtil
    {
        /// <summary>
        /// Writes an Int32 byte count and then the UTF-8 bytes; the count is in bytes, not
        /// characters, so "é" writes length 2 followed by two bytes. Null and empty strings both
        /// write only a zero length.
        /// </summary>
        internal static void Serialize(this BinaryWriter writer, string s)
        {
            var length = string.IsNullOrEmpty(s) ? 0 : Encoding.UTF8.GetByteCount(s);
            writer.Write(length);
            if (length > 0) { writer.Write(Encoding.UTF8.GetBytes(s)); }
            
        }

        internal static string DeserializeString(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            // A zero length returns null, so an empty string written by Serialize comes back as
            // null.
            if (length == 0) return null;
            var ts = reader.ReadBytes(length);
            return Encoding.UTF8.GetString(ts, 0, ts.Length);
        }        
    }
}

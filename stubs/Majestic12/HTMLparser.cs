// Stand-in for the Majestic12 HTML parser (not served as a package): a forward HTML/XML tokenizer
// that returns one chunk per ParseNext call: open and close tags with their attributes, text runs,
// scripts (the whole element) and, when asked for, comments. Offsets are bytes of the encoding set
// with SetEncoding (UTF-8 unless told otherwise).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Majestic12
{
    public class HTMLparser : IDisposable
    {
        public bool bAutoExtractBetweenTagsOnly;
        /// <summary>Comments come back as chunks; otherwise they are skipped.</summary>
        public bool bAutoKeepComments;
        /// <summary>A script chunk's oHTML is the whole element; otherwise it is empty (the script is dropped).</summary>
        public bool bAutoKeepScripts = true;
        /// <summary>Whitespace between tags comes back as a single space.</summary>
        public bool bCompressWhiteSpaceBeforeTag;
        /// <summary>The oHTML of tags is the raw markup; otherwise it is rebuilt from the tag.</summary>
        public bool bKeepRawHTML;
        /// <summary>Text chunks come back with all character entities decoded.</summary>
        public bool bDecodeEntities;
        /// <summary>Text chunks come back with &amp;amp; &amp;lt; &amp;gt; &amp;quot; &amp;apos; &amp;nbsp; decoded.</summary>
        public bool bDecodeMiniEntities;
        public bool bEnableHeuristics;
        public Encoding oEnc = Encoding.UTF8;

        private readonly List<ParserTagData> tagData;
        private bool hashMode = true;
        private string html;
        private int pos;
        private int mappedChar;
        private int mappedByte;

        public HTMLparser()
        {
        }

        /// <summary>
        /// A parser told which tags (and which of their attributes) the caller looks for; every
        /// tag and attribute is still returned, as callers read attributes beyond the listed ones.
        /// </summary>
        public HTMLparser(List<ParserTagData> tags)
        {
            tagData = tags;
        }

        public void SetChunkHashMode(bool hashMode)
        {
            this.hashMode = hashMode;
        }

        public void SetEncoding(Encoding enc)
        {
            oEnc = enc;
        }

        public void Init(byte[] data)
        {
            Init(oEnc.GetString(data, 0, data.Length));
        }

        public void Init(string text)
        {
            html = text ?? string.Empty;
            Reset();
        }

        /// <summary>Starts again from the beginning of the input.</summary>
        public void Reset()
        {
            pos = 0;
            mappedChar = 0;
            mappedByte = 0;
            // a byte order mark is counted in the offsets but is no text
            if (html != null && html.Length > 0 && html[0] == '\uFEFF') pos = 1;
        }

        /// <summary>Drops the input.</summary>
        public void CleanUp()
        {
            html = null;
            pos = 0;
        }

        public void Close()
        {
            CleanUp();
        }

        public void Dispose()
        {
            CleanUp();
        }

        private int ByteOffset(int charIndex)
        {
            if (charIndex < mappedChar)
            {
                mappedChar = 0;
                mappedByte = 0;
            }
            mappedByte += oEnc.GetByteCount(html.AsSpan(mappedChar, charIndex - mappedChar));
            mappedChar = charIndex;
            return mappedByte;
        }

        private HTMLchunk NewChunk(HTMLchunkType type, int start, int end)
        {
            var chunk = new HTMLchunk(hashMode) { oType = type };
            chunk.iChunkOffset = ByteOffset(start);
            chunk.iChunkLength = ByteOffset(end) - chunk.iChunkOffset;
            return chunk;
        }

        /// <summary>The next chunk, or null at the end of the input.</summary>
        public HTMLchunk ParseNext()
        {
            while (html != null && pos < html.Length)
            {
                int start = pos;
                if (!StartsTag(pos))
                {
                    int end = pos + 1;
                    while (end < html.Length && !StartsTag(end)) end++;
                    pos = end;
                    var raw = html.Substring(start, end - start);
                    if (bCompressWhiteSpaceBeforeTag && raw.Trim().Length == 0 && end < html.Length)
                    {
                        raw = " ";
                    }
                    var text = NewChunk(HTMLchunkType.Text, start, end);
                    text.oHTML = bDecodeEntities ? WebUtility.HtmlDecode(raw) : bDecodeMiniEntities ? DecodeMini(raw) : raw;
                    return text;
                }
                if (string.CompareOrdinal(html, pos, "<!--", 0, 4) == 0)
                {
                    int close = html.IndexOf("-->", pos + 4, StringComparison.Ordinal);
                    pos = close < 0 ? html.Length : close + 3;
                    if (!bAutoKeepComments) continue;
                    var comment = NewChunk(HTMLchunkType.Comment, start, pos);
                    comment.oHTML = html.Substring(start, pos - start);
                    return comment;
                }
                if (string.CompareOrdinal(html, pos, "<![CDATA[", 0, 9) == 0)
                {
                    int close = html.IndexOf("]]>", pos + 9, StringComparison.Ordinal);
                    pos = close < 0 ? html.Length : close + 3;
                    var cdata = NewChunk(HTMLchunkType.Text, start, pos);
                    cdata.oHTML = html.Substring(start + 9, (close < 0 ? html.Length : close) - start - 9);
                    return cdata;
                }
                return ParseTag(start);
            }
            return null;
        }

        private bool StartsTag(int i)
        {
            if (html[i] != '<' || i + 1 >= html.Length) return false;
            char c = html[i + 1];
            return char.IsLetter(c) || c == '/' || c == '!' || c == '?' || c == '_';
        }

        private HTMLchunk ParseTag(int start)
        {
            int i = start + 1;
            bool closing = html[i] == '/';
            if (closing) i++;
            int nameStart = i;
            while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '>' && html[i] != '/') i++;
            string name = html.Substring(nameStart, i - nameStart).ToLowerInvariant();
            bool declaration = name.Length > 0 && (name[0] == '!' || name[0] == '?');

            var attrs = new List<(string, string, char)>();
            bool selfClosed = false;
            while (i < html.Length && html[i] != '>')
            {
                char c = html[i];
                if (char.IsWhiteSpace(c) || declaration) { i++; continue; }
                if (c == '/' || c == '?')
                {
                    selfClosed = c == '/' || selfClosed;
                    i++;
                    continue;
                }
                int an = i;
                while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '=' && html[i] != '>' && html[i] != '/') i++;
                string attr = html.Substring(an, i - an).ToLowerInvariant();
                while (i < html.Length && char.IsWhiteSpace(html[i])) i++;
                string value = string.Empty;
                char quote = '"';
                if (i < html.Length && html[i] == '=')
                {
                    i++;
                    while (i < html.Length && char.IsWhiteSpace(html[i])) i++;
                    if (i < html.Length && (html[i] == '"' || html[i] == '\''))
                    {
                        quote = html[i];
                        int vs = ++i;
                        while (i < html.Length && html[i] != quote) i++;
                        value = html.Substring(vs, i - vs);
                        if (i < html.Length) i++;
                    }
                    else
                    {
                        int vs = i;
                        while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '>') i++;
                        value = html.Substring(vs, i - vs);
                    }
                }
                attrs.Add((attr, value, quote));
                selfClosed = false;
            }
            if (i < html.Length) i++;
            pos = i;

            if (!closing && name == "script" && !selfClosed)
            {
                int close = html.IndexOf("</script", pos, StringComparison.OrdinalIgnoreCase);
                int end = close < 0 ? html.Length : html.IndexOf('>', close);
                pos = close < 0 || end < 0 ? html.Length : end + 1;
            }

            var type = closing ? HTMLchunkType.CloseTag : name == "script" ? HTMLchunkType.Script : HTMLchunkType.OpenTag;
            var chunk = NewChunk(type, start, pos);
            chunk.sTag = name;
            chunk.bEndClosure = selfClosed || declaration;
            foreach (var (attr, value, quote) in attrs)
            {
                chunk.AddParam(attr, value, quote);
            }
            // a script is kept whole (bAutoKeepScripts) or dropped: its chunk then carries only the tag's attributes
            chunk.oHTML = type == HTMLchunkType.Script ? (bAutoKeepScripts ? html.Substring(start, pos - start) : string.Empty)
                : bKeepRawHTML || declaration ? html.Substring(start, pos - start)
                : chunk.GenerateHTML();
            return chunk;
        }

        private static string DecodeMini(string text)
        {
            if (text.IndexOf('&') < 0) return text;
            return text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"")
                .Replace("&apos;", "'").Replace("&nbsp;", "\u00A0").Replace("&amp;", "&");
        }

        /// <summary>
        /// Walks text with entities in it and stops once charOffset characters (an entity counting
        /// as one) are behind: the chunk returned is the last character or entity read, so its
        /// offset plus its length is the place in buf after charOffset decoded characters.
        /// </summary>
        public static HTMLchunk ParseTextWithEntities(char[] buf, int len, int charOffset)
        {
            var chunk = new HTMLchunk(false) { oType = HTMLchunkType.Text, oHTML = string.Empty };
            int i = 0;
            for (int n = 0; n < charOffset && i < len; n++)
            {
                int unit = 1;
                if (buf[i] == '&')
                {
                    int semi = Array.IndexOf(buf, ';', i, Math.Min(len - i, 12));
                    if (semi > i + 1) unit = semi - i + 1;
                }
                chunk.iChunkOffset = i;
                chunk.iChunkLength = unit;
                chunk.oHTML = WebUtility.HtmlDecode(new string(buf, i, unit));
                i += unit;
            }
            return chunk;
        }
    }
}

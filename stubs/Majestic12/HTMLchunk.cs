// Stand-in for the Majestic12 HTML parser (not served as a package): one piece of parsed HTML
// (a tag, a text run, a script or a comment) with its attributes and its place in the input.
using System;
using System.Collections.Generic;
using System.Text;

namespace Majestic12
{
    public class HTMLchunk : ICloneable
    {
        public HTMLchunkType oType;
        /// <summary>Tag name in lower case, with its namespace prefix ("dc:title").</summary>
        public string sTag;
        /// <summary>Raw HTML of a tag (or the whole script), or the text of a text chunk.</summary>
        public string oHTML;
        public string[] sParams = new string[0];
        public string[] sValues = new string[0];
        public int iParams;
        /// <summary>Offset of the chunk in the input, in bytes of the parser's encoding.</summary>
        public int iChunkOffset;
        public int iChunkLength;
        /// <summary>The open tag closes itself: &lt;br/&gt;.</summary>
        public bool bEndClosure;
        public bool bHashMode;

        private char[] quotes = new char[0];

        public HTMLchunk(bool bHashMode)
        {
            this.bHashMode = bHashMode;
        }

        public bool IsInstantCloseTag()
        {
            return oType == HTMLchunkType.OpenTag && bEndClosure;
        }

        public bool HasAnyParams()
        {
            return iParams > 0;
        }

        private int IndexOf(string name)
        {
            for (int i = 0; i < iParams; i++)
            {
                if (string.Equals(sParams[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public string GetParamValue(string name)
        {
            int i = IndexOf(name);
            return i < 0 ? null : sValues[i];
        }

        public string GetAttributeValue(string name)
        {
            return GetParamValue(name);
        }

        /// <summary>Value of the attribute with or without a namespace prefix: "role" finds "opf:role".</summary>
        public string GetAttributeValueIgnoreNs(string name)
        {
            for (int i = 0; i < iParams; i++)
            {
                var p = sParams[i];
                var colon = p.IndexOf(':');
                if (string.Equals(colon < 0 ? p : p.Substring(colon + 1), name, StringComparison.OrdinalIgnoreCase)) return sValues[i];
            }
            return null;
        }

        public string GetNamespace()
        {
            var colon = sTag == null ? -1 : sTag.IndexOf(':');
            return colon < 0 ? null : sTag.Substring(0, colon);
        }

        public string GetNameWithoutNamespace()
        {
            var colon = sTag == null ? -1 : sTag.IndexOf(':');
            return colon < 0 ? sTag : sTag.Substring(colon + 1);
        }

        public void AddParam(string name, string value)
        {
            AddParam(name, value, '"');
        }

        internal void AddParam(string name, string value, char quote)
        {
            int n = iParams;
            Array.Resize(ref sParams, n + 1);
            Array.Resize(ref sValues, n + 1);
            Array.Resize(ref quotes, n + 1);
            sParams[n] = name;
            sValues[n] = value;
            quotes[n] = quote;
            iParams = n + 1;
        }

        public void SetParamValue(string name, string value, int quoteChar)
        {
            int i = IndexOf(name);
            if (i < 0)
            {
                AddParam(name, value, (char)quoteChar);
                return;
            }
            sValues[i] = value;
            if (i < quotes.Length) quotes[i] = (char)quoteChar;
        }

        public void UpdateParam(string name, string value)
        {
            int i = IndexOf(name);
            if (i < 0) AddParam(name, value);
            else sValues[i] = value;
        }

        public void RemoveParam(string name)
        {
            int i = IndexOf(name);
            if (i < 0) return;
            var p = new List<string>(sParams); p.RemoveAt(i); sParams = p.ToArray();
            var v = new List<string>(sValues); v.RemoveAt(i); sValues = v.ToArray();
            var q = new List<char>(quotes); q.RemoveAt(i); quotes = q.ToArray();
            iParams--;
        }

        /// <summary>The attributes as HTML: name="value" pairs separated by spaces.</summary>
        public string GenerateParamsHTML()
        {
            var sb = new StringBuilder();
            AppendParams(sb);
            return sb.ToString();
        }

        private void AppendParams(StringBuilder sb)
        {
            for (int i = 0; i < iParams; i++)
            {
                if (i > 0) sb.Append(' ');
                var value = sValues[i] ?? string.Empty;
                char q = i < quotes.Length && (quotes[i] == '\'' || quotes[i] == '"') ? quotes[i] : '"';
                if (value.IndexOf(q) >= 0) q = q == '"' ? '\'' : '"';
                sb.Append(sParams[i]).Append('=').Append(q).Append(value).Append(q);
            }
        }

        public string GenerateHTML()
        {
            var sb = new StringBuilder();
            GenerateHTML(sb);
            return sb.ToString();
        }

        /// <summary>Writes the chunk as HTML: tags are rebuilt from their name and attributes.</summary>
        public void GenerateHTML(StringBuilder sb)
        {
            bool declaration = sTag != null && sTag.Length > 0 && (sTag[0] == '!' || sTag[0] == '?');
            switch (oType)
            {
                case HTMLchunkType.OpenTag when !declaration:
                    sb.Append('<').Append(sTag);
                    if (iParams > 0)
                    {
                        sb.Append(' ');
                        AppendParams(sb);
                    }
                    sb.Append(bEndClosure ? "/>" : ">");
                    break;
                case HTMLchunkType.CloseTag:
                    sb.Append("</").Append(sTag).Append('>');
                    break;
                default:
                    sb.Append(oHTML);
                    break;
            }
        }

        public object Clone()
        {
            var c = (HTMLchunk)MemberwiseClone();
            c.sParams = (string[])sParams.Clone();
            c.sValues = (string[])sValues.Clone();
            c.quotes = (char[])quotes.Clone();
            return c;
        }

        public HTMLchunk CloneChunk()
        {
            return (HTMLchunk)Clone();
        }
    }
}

/*
 * Holds a CSS selector name and its properties, which parseAttributes fills from a declaration
 * block. The properties are rendered back to text either in a fixed built-in layout or through an
 * ICssPropertyFormatter. Both renderings list properties in the SortedList's key order rather than
 * source order. Both return an empty string when the rule has no properties.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralmetra.Core.Documents.Css
{
    /// <summary>
    /// 	CSS rule object.
    /// </summary>
    public class CssRule
    {
        private string _name = String.Empty;
        /// <summary>
        /// Keys are sorted by the default string comparer, so both ToString overloads emit
        /// properties alphabetically rather than in the order they were parsed.
        /// </summary>
        private SortedList<string, string> _attributes = new SortedList<string, string>();

        internal int Index { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public SortedList<string, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public override string ToString()
        {
            // A rule with a name but no properties still renders as nothing.
            if (_attributes.Count == 0)
            {
                return String.Empty;
            }

            // Example: name "p" with one property color = red gives "p{\n color: red;\n}".
            var sb = new StringBuilder(_name);
            sb.Append("{\n");
            foreach (var pair in _attributes)
            {
                sb.AppendFormat(" {0}: {1};\n", pair.Key, pair.Value);
            }
            sb.Append("}");

            return sb.ToString();
        }

        public string ToString(ICssPropertyFormatter formatter)
        {
            // The null check runs before the empty check, so even a rule with no properties needs
            // a non-null formatter.
            if (formatter == null) throw new ArgumentNullException();
            if (_attributes.Count == 0)
            {
                return String.Empty;
            }

            var sb = new StringBuilder();
            formatter.AppendRuleName(sb, _name);
            foreach (var pair in _attributes)
            {
                formatter.AppendRule(sb, pair.Key, pair.Value);
            }
            formatter.AppendRuleEnd(sb);

            return sb.ToString();
        }

        internal void parseAttributes(string s)
        {
            // Every closing brace is removed before splitting on semicolons, so the trailing "}"
            // of a block does not end up in the last value.
            var parts = s.Replace("}", "").Split(';');
            foreach (var part in parts)
            {
                // Pieces without a colon, such as the empty piece after a final semicolon, are
                // skipped.
                if (!part.Contains(":")) continue;
                // Splitting on the first colon only keeps colons inside the value, e.g.
                // "background: url(a:b)" gives value "url(a:b)".
                var p = part.Split(new[] { ':' }, 2);
                var name = p[0].Trim().ToLower(); // do not allow properties duplicity
                // The later declaration wins: "color:red;Color:blue" leaves one key, color, with
                // value blue.
                if (Attributes.ContainsKey(name))
                {
                    Attributes.Remove(name);
                }
                Attributes.Add(name, p[1].Trim());
            }
        }
    }
}

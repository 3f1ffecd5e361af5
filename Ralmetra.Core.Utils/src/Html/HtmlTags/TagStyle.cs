/*
 * Keeps CSS properties in a name-to-value map, plus an optional inline style string, and writes
 * both as one single-quoted style attribute. Typed reads go through getProperty; Display uses it
 * to supply the display value that Visible checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Format = System.String;
using PropertyIterator = System.Collections.Generic.KeyValuePair<string, string>;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public class TagStyle {
		private readonly Dictionary<string, string> style = new Dictionary<string, string>();

		public string Display {
			get { return getProperty<string>("display"); }
		}

		/// <summary>
		/// Strips the suffix, then the prefix, from the stored value and converts the rest to T; a
		/// missing property gives default(T). For example, '12px' with suffix 'px' becomes '12',
		/// which is 12 for T int. A suffix or prefix that is at least as long as the value, or that
		/// doesn't match it, throws ArgumentException.
		/// </summary>
		private T getProperty<T>(string name, string suffix=null, string prefix=null) {
			if (!style.ContainsKey(name)) {
				return default(T);
			}

			var value = style[name];

			if (!string.IsNullOrEmpty(suffix)) {
				if (suffix.Length >= value.Length) {
					throw new ArgumentException("suffix is too long");
				}
				if (!value.EndsWith(suffix)) {
					throw new ArgumentException("invalid suffix: " + value + " does not end with " + suffix);
				}
				value = value.Substring(0, value.Length - suffix.Length);
			}
			if (!string.IsNullOrEmpty(prefix)) {
				if (prefix.Length >= value.Length) {
					throw new ArgumentException("prefix is too long");
				}
				if (!value.StartsWith(prefix)) {
					throw new ArgumentException("invalid prefix: " + value + " does not start with " + prefix);
				}
				value = value.Substring(prefix.Length);
			}

			return (T)Convert.ChangeType(value, typeof(T), null);
		}

		private string inlineStyle;

		public string InlineStyle {
			get { return inlineStyle; }
		}

		public override string ToString() {
			// With no properties and no inline style this returns an empty string, so
			// writeAttributes adds no style attribute.
			if (style.Count == 0 && string.IsNullOrEmpty(InlineStyle)) {
				return "";
			}

			// For example, an inline style of 'color: red;' plus display none gives style='color:
			// red;display: none;'.
			var sb = new StringBuilder("style='");
			if (!string.IsNullOrEmpty(InlineStyle)) {
				sb.Append(InlineStyle);
			}

			foreach (var item in style) {
				// Commas in line-height become dots, so 1,5 is written as 1.5.
				if (item.Key == "line-height") {
					sb.AppendFormat("{0}: {1};", item.Key, item.Value.Replace(',', '.'));
				} else {
					sb.AppendFormat("{0}: {1};", item.Key, item.Value);
				}
			}
			sb.Append("'");

			return sb.ToString();
		}
	}
}

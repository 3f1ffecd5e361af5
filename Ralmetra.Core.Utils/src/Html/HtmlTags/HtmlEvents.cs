/*
 * Holds event attribute names and values and appends each pair as name="value", with a leading
 * space, to a tag's attribute list. ToString returns the same text on its own.
 */
using System.Collections.Generic;
using System.Text;
using Format = System.String;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public class HtmlEvents {
		private readonly Dictionary<string, string> actionMap = new Dictionary<string, string>();

		internal void ToString(StringBuilder sb) {
			foreach (var item in actionMap) {
				sb.AppendFormat(" {0}=\"{1}\"", item.Key, item.Value);
			}
		}

		public override string ToString() {
			var sb = new StringBuilder();
			ToString(sb);
			return sb.ToString();
		}
	}
}

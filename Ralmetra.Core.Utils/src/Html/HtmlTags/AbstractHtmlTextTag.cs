/*
 * Base for tags whose only content is the InnerText string, written verbatim; a null or empty text
 * reports no inner content to closeTag.
 */
using System.Text;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public abstract class AbstractHtmlTextTag: AbstractHtmlTag {
		public string InnerText { get; set; }

		protected override bool fillTag(StringBuilder sb) {
			if (!string.IsNullOrEmpty(InnerText)) {
				sb.Append(InnerText);
			}
			return !string.IsNullOrEmpty(InnerText);
		}
	}
}

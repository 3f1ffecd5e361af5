/*
 * Lists never render empty. When no items were added, a shared li with class 'empty' is added only
 * for the fillTag call and removed again, so the stored items stay unchanged.
 */
using System.Text;
using Format = System.String;

namespace Ralmetra.Core.Utils.Html.HtmlTags.Container {
	public abstract class AbstractHtmlList : AbstractHtmlContainer {
		private static HtmlListItem emptyListItem = new HtmlListItem { CssClass = "empty" };

		protected override bool fillTag(System.Text.StringBuilder sb) {
			if (innerTags.Count == 0) {
				innerTags.Add(emptyListItem);
				bool filled = base.fillTag(sb);
				innerTags.Remove(emptyListItem);
				return filled;
			}

			return base.fillTag(sb);
		}
	}
}

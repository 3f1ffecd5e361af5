/*
 * Container rendered as an li element; it accepts any non-null child except itself.
 */
namespace Ralmetra.Core.Utils.Html.HtmlTags.Container {
	public class HtmlListItem: AbstractHtmlContainer {
		public override string TagName {
			get { return "li"; }
		}
	}
}

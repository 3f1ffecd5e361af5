/*
 * Container rendered as a div element; it accepts any non-null child except itself.
 */
namespace Ralmetra.Core.Utils.Html.HtmlTags.Container {
	public class HtmlDiv : AbstractHtmlContainer {
		public override string TagName {
			get { return "div"; }
		}
	}
}

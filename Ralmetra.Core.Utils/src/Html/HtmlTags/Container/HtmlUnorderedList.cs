/*
 * Renders a ul whose children must be li, ul or ol tags; any other child makes addTag throw unless
 * force is set.
 */
namespace Ralmetra.Core.Utils.Html.HtmlTags.Container {
	public class HtmlUnorderedList : AbstractHtmlList {
		public override string TagName {
			get { return "ul"; }
		}

		protected override bool isValidInnerTag(AbstractHtmlTag tag) {
			return tag != this && (tag.TagName == "li" || tag.TagName == "ul" || tag.TagName == "ol");
		}
	}
}

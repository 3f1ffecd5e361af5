/*
 * Heading tag whose name comes from Level: Level 2 renders h2, while the default of -1, or any
 * other negative value, renders a bare h.
 */
using System;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public class HtmlHeading : AbstractHtmlTextTag {
		public override string TagName {
			get {
				if (Level < 0) {
					return "h";
				}
				return String.Format("h{0}", Level);
			}
		}

		public int Level { get; set; }

		public HtmlHeading() {
			Level = -1;
		}
	}
}

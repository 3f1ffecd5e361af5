/*
 * Text tag rendered as an a element. After the common attributes it appends href and then target,
 * each only when it is non-empty.
 */
using System.Text;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public class HtmlLink : AbstractHtmlTextTag {
		public HtmlLink() : base() {
		}

		public override string TagName {
			get { return "a"; }
		}

		public string Href { get; set; }

		private string target;

		public string Target {
			get { return target; }
		}

		protected override void writeAttributes(StringBuilder sb) {
			// The base call comes first, so class, id, style and events come before href in the
			// output.
			base.writeAttributes(sb);

			if (!string.IsNullOrEmpty(Href))
				sb.AppendFormat(" href='{0}'", Href);

			if (!string.IsNullOrEmpty(Target))
				sb.AppendFormat(" target='{0}'", Target);
		}
	}
}

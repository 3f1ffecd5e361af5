/*
 * Base for tags that hold child tags. Children enter through addTag, which checks them with the
 * overridable isValidInnerTag. fillTag then writes each child's ToHtml in insertion order between
 * the container's own opening and closing tags, and the same live list is exposed for enumeration.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	/// <summary>
	/// Html tag holding other tags
	/// </summary>
	public abstract class AbstractHtmlContainer : AbstractHtmlTag, IEnumerable<AbstractHtmlTag> {
		protected List<AbstractHtmlTag> innerTags = new List<AbstractHtmlTag>();

		/// <summary>
		/// added tag shoud return true from isValidInnerTag method
		/// </summary>
		public void addTag(AbstractHtmlTag tag, bool force = false) {
			// Setting force skips the isValidInnerTag check; otherwise a rejected tag raises
			// InvalidInnerTagException.
			if (isValidInnerTag(tag) | force) {
				// The hidden flag is set only at insertion, so children added before this
				// container became hidden keep their own visibility.
				if (!Visible) {
					tag.insideHiddenContainer = true;
				}
				innerTags.Add(tag);
			} else {
				throw new InvalidInnerTagException(this, tag);
			}
		}

		protected virtual bool isValidInnerTag(AbstractHtmlTag tag) {
			return tag != null && tag != this;
		}

		protected override bool fillTag(StringBuilder sb) {
			// Returning false tells closeTag that there was no inner content.
			if (innerTags.Count == 0) {
				return false;
			}

			foreach (AbstractHtmlTag tag in innerTags) {
				sb.Append(tag.ToHtml());
			}
			return true;
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return innerTags.GetEnumerator();
		}

		#endregion

		#region IEnumerable<AbstractHtmlTag> Members

		IEnumerator<AbstractHtmlTag> IEnumerable<AbstractHtmlTag>.GetEnumerator() {
			return innerTags.GetEnumerator();
		}

		#endregion
	}
}

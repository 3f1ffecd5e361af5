/*
 * Base for every HTML tag object. ToHtml runs a fixed sequence of openTag, writeAttributes, the
 * closing '>', fillTag and closeTag, and subclasses can override each step. CssClass, Id, the
 * TagStyle and the HtmlEvents supply the attributes. Visible combines the style's display value
 * with a flag that containers set on children added while the container is hidden.
 */
using System;
using System.Text;
using Format = System.String;
using PropertyIterator = System.Collections.Generic.KeyValuePair<string, string>;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public abstract class AbstractHtmlTag : IHtmlElement {
		private string id;

		public abstract string TagName { get; }

		public string CssClass { get; set; }

		public string Id {
			get { return id; }
		}

		public TagStyle Style { get; protected set; }
		public HtmlEvents Events { get; protected set; }

		/// <summary>
		/// Set by AbstractHtmlContainer.addTag when this tag is added to a container that is not
		/// Visible.
		/// </summary>
		internal bool insideHiddenContainer;
		public bool Visible {
			get { return !insideHiddenContainer && Style.Display != "none"; }
		}
		
		public AbstractHtmlTag() {
			Style = new TagStyle();
			Events = new HtmlEvents();
		}

		/// <summary>
		/// renders the tag with its attributes and inner content
		/// </summary>
		/// <returns>tag as html</returns>
		public string ToHtml() {
			var sb = new StringBuilder();
			ToHtml(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Example for an HtmlLink with CssClass 'nav', Href 'a.html' and InnerText 'Next': the
		/// output is &lt;a class='nav' href='a.html'&gt;Next&lt;/a&gt; followed by a space.
		/// </summary>
		public virtual void ToHtml(StringBuilder sb) {
			if (openTag(sb)) {
				// assuming that if tag is not opened, 
				// there is no attributes to be written
				writeAttributes(sb);
				sb.Append(">");
			}

			bool hasInnerText = fillTag(sb);
			closeTag(sb, hasInnerText);
		}

		/// <param name="sb">wrapped tag opening</param>
		/// <returns>return false if tag is not open</returns>
		protected virtual bool openTag(StringBuilder sb) {
			sb.AppendFormat("<{0}", TagName);
			return true;
		}

		/// <summary>
		/// defines how to generate html attributes
		/// </summary>
		/// <param name="sb">target builder to append attributes to</param>
		protected virtual void writeAttributes(StringBuilder sb) {
			// Attributes are written in the order class, id, style, then events; subclasses append
			// theirs after calling this method.
			if (!string.IsNullOrEmpty(CssClass))
				sb.AppendFormat(" class='{0}'", CssClass);

			if (!string.IsNullOrEmpty(Id))
				sb.AppendFormat(" id='{0}'", Id);

			string style = Style.ToString();

			if (!string.IsNullOrEmpty(style))
				sb.AppendFormat(" {0}", style);

			Events.ToString(sb);
		}

		/// <summary>
		/// form a tag closing
		/// </summary>
		/// <param name="hasInnerText">whether the tag has inner content</param>
		protected virtual void closeTag(StringBuilder sb, bool hasInnerText) {
			if (TagName != null) {
				sb.AppendFormat("</{0}>", TagName);
				// Every closing tag is followed by a single space in the output.
				sb.Append(" ");
			}
		}

		protected abstract bool fillTag(StringBuilder sb);
	}
}

/*
 * Raised by addTag when a child is rejected. The message names both tags, for example: Tag div
 * cannot be placed inside container ul.
 */
using System;
using PropertyIterator = System.Collections.Generic.KeyValuePair<string, string>;

namespace Ralmetra.Core.Utils.Html.HtmlTags {
	public class InvalidInnerTagException : Exception {
		internal InvalidInnerTagException(AbstractHtmlTag container, AbstractHtmlTag inner)
			: base(string.Format("Tag {0} cannot be placed inside container {1}"
				, inner.TagName
				, container.TagName)) { }
	}
}

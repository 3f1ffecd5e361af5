namespace Ralmetra.Core.Utils.Html.HtmlTags {
	/// <summary>
	/// An element of the generated html; AbstractHtmlTag is the one kind there is.
	/// </summary>
	public interface IHtmlElement {
	}
}

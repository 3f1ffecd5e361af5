namespace Ralmetra.Core.Epub.Reader
{
	/// <summary>
	/// This interface is implemented by OS specific code in order to obtain resources for serving books.
	/// </summary>
	public interface IStaticResourcesProvider
	{
		/// <summary>
		/// Gets the the content of jQuery library as a string.
		/// </summary>
		/// <returns>The j query.</returns>
		string GetJQuery ();

		/// <summary>
		/// Gets the length of the jQuery library text. Typically do not include null-terminating character.
		/// </summary>
		/// <returns>The j query length.</returns>
		int GetJQueryLength ();

		/// <summary>
		/// Gets the pagination scripts.
		/// </summary>
		/// <returns>The pagination script.</returns>
		string GetPagingScript ();

		/// <summary>
		/// Gets the length of the pagination scripts string.
		/// </summary>
		/// <returns>The pagination script length.</returns>
		int GetPagingScriptLength ();

		/// <summary>
		/// Gets the paging CSS style.
		/// </summary>
		/// <returns>The paging style.</returns>
		/// <param name="uniqueClassName">Unique class name.</param>
		string GetPagingStyle (string uniqueClassName);

		/// <summary>
		/// Gets the default cover HTML.
		/// </summary>
		/// <returns>The default cover page.</returns>
		string GetDefaultCoverHtml (string coverSrc);

		/// <summary>
		/// Gets the special text dispplayed if book file doesn't annouce spine nor magic text attribute.
		/// </summary>
		/// <returns>The no chapter content text.</returns>
		string GetNoChapterContentText ();

		/// <summary>
		/// Gets the default image base-64 encoded icon.
		/// </summary>
		/// <returns>The default image base64.</returns>
		string GetDefaultImageBase64 ();

		/// <summary>
		/// Gets the loader image base-64 encoded icon.
		/// </summary>
		/// <returns>The loader image base64.</returns>
		string GetLoaderImageBase64 ();

		/// <summary>
		/// Gets the selection pointer start base-64 encoded icon.
		/// </summary>
		/// <returns>The selection pointer start base64.</returns>
		string GetSelectionPointerStartBase64 ();

		/// <summary>
		/// Gets the selection pointer end base64 encoded icon.
		/// </summary>
		/// <returns>The selection pointer end base64.</returns>
		string GetSelectionPointerEndBase64 ();

		/// <summary>
		/// Determines whether this instance has selection pointers with the same icon images.
		/// </summary>
		/// <value><c>true</c> if this instance has same selection pointers; otherwise, <c>false</c>.</value>
		bool HasSameSelectionPointers { get; }
	}
}

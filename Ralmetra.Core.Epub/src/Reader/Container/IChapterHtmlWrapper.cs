using System;
using System.Text;
using Ralmetra.Core.Epub.Reader.Fonts;

namespace Ralmetra.Core.Epub.Reader.Container
{
	/// <summary>
	/// Contract for the device layout engine that turns chapter HTML into paginated chunks.
	/// Configure must run before Process, the Update methods or the effective size getters, since
	/// they rely on CurrentConfig.
	/// </summary>
	public interface IChapterHtmlWrapper : IDisposable
	{
		/// <summary>
		/// Processes the given chapter. Result contains a list of HTML chunks to be displayed at a page as a whole
		/// (one by one), HTML fragments inlined for use inside HTML in-place inside a list of blocks (having className
		/// attribute) describing desired way of displaying the column, and structure with length of inline styles
		/// and paginability.
		/// </summary>
		/// <param name="c">Chapter containing raw HTML</param>
		/// <param name="initPosition"><see cref="ProcessedChapterChunk.OffsetInChapter" /></param>
		ProcessedChapter Process (Chapter c, int initPosition);

		/// <summary>
		/// Gets length of all pagination script in bytes (to properly set size of output stream).
		/// </summary>
		/// <value>The length of the pagination scripts.</value>
		int PaginationScriptsLen { get; }

		/// <summary>
		/// Concatenates pagination scripts to an existing string builder.
		/// </summary>
		/// <param name="sb">String builder to capture the result/</param>
		/// <param name="uniqueCssName">Unique suffix applied to pagination script function to
		/// prevent name collisions when JavaScript is while client-side is shared across multiple book chapters.f</param>
		void InlinePaginationHeader (StringBuilder sb, string uniqueCssName);

		/// <summary>
		/// Concatenates given HTML head content to an existing string builder.
		/// </summary>
		/// <param name="sb">String builder to append head fragments to.</param>
		/// <param name="headContent">Head content string (escaped).</param>
		void InlineHead (StringBuilder sb, string headContent);

		/// <summary>
		/// Parses HTML head (i.e. generates <see cref="Chapter.Head"/> from <see cref="Chapter.Head"/>).
		/// </summary>
		/// <param name="c">Chapter to analyze.</param>
		void ParseHead (Chapter c);

		/// <summary>
		/// Gets the content div start tag.
		/// </summary>
		/// <returns>The content div start.</returns>
		string GetContentDivStart ();

		/// <summary>
		/// Gets the content div end.
		/// </summary>
		/// <returns>The content div end.</returns>
		string GetContentDivEnd ();

		/// <summary>
		/// Configures the HTML layout engine. This method has to be first used before any
		/// Process method because it sets <see cref="CurrentConfig" /> property.
		/// </summary>
		/// <param name="config">Current configuration.</param>
		void Configure (HtmlWrapperConfig config);

		/// <summary>
		/// Gets the current configuration.
		/// </summary>
		/// <value>The current config.</value>
		HtmlWrapperConfig CurrentConfig { get; }
		//after initialization use update method

		/// <summary>
		/// Updates the width and height of the viewing places.
		/// </summary>
		/// <param name="w">screen width</param>
		/// <param name="h">height (including top and bottom space of the navigation bar)</param>
		bool UpdateScreenSize (int w, int h);

		/// <summary>
		/// Updates the font size and name.
		/// </summary>
		/// <param name="size">Size (pt).</param>
		/// <param name="name">Name as reported by GetFontFamily or alias supported by browsers.</param>
		bool UpdateFont (int size, string name, bool bold);

		/// <summary>
		/// Updates the night mode.
		/// </summary>
		bool UpdateNightMode (bool night);

		/// <summary>
		/// Creates the default configuration. Needed to display cover page or any other setting
		/// not coming from the book.
		/// </summary>
		/// <returns>The default config.</returns>
		HtmlWrapperConfig CreateDefaultConfig ();

		/// <summary>
		/// Gets the effective physical width of all pages. Provided for use of <see cref="IPageCountEstimator" />
		/// </summary>
		/// <value>The content width.</value>
		int EffectiveContentWidth { get; }

		/// <summary>
		/// Gets the effective height of the overall page content, which is smaller than screen height
		/// due to top and bottom margins.
		/// </summary>
		/// <value>The content height.</value>
		int EffectiveContentHeight { get; }

		/// <summary>
		/// Gets the effective height of the overall page content, which is smaller than screen height
		/// due to top and bottom margins.
		/// </summary>
		/// <returns>The content height.</returns>
		/// <param name="cfg">config with actual margins to be applied.</param>
		int GetEffectiveHeight (HtmlWrapperConfig cfg);

		/// <summary>
		/// Gets the effective width of the overall page content, which is smaller than screen width due to side margins.
		/// </summary>
		/// <returns>The content width.</returns>
		/// <param name="cfg">config with actual margins to be applied.</param>
		int GetEffectiveWidth (HtmlWrapperConfig cfg);

		/// <summary>
		/// Occurs when the the configuration changes.
		/// </summary>
		event Action<ConfigChangedEventArgs> OnConfigurationChanged;

		/// <summary>
		/// Adds the custom font.
		/// </summary>
		/// <param name="font">Font.</param>
		void AddCustomFont (AbstractCustomFont font);

		/// <summary>
		/// Maps a font alias to its real name.
		/// </summary>
		/// <param name="name">Name alias.</param>
		string GetFontFamily (string name);
	}
}

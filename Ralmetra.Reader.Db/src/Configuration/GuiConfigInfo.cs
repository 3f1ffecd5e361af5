/*
 * Defines the font id enum and the interface through which the UI reads and stores its display
 * settings: font choice and size limits, a view type and sort order per section, and a few
 * behaviour flags.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Configuration
{
    /// <summary>
    /// Named fonts use ids 100 and 101 rather than following on from Default at 0.
    /// </summary>
    public enum FontNames
    {
        Default = 0,
        DejaVu_Serif = 100,
        Georgia = 101
    };

    public interface IGuiConfigInfo
    {
        /// <summary>
        /// GetFontId and GetFontName convert between a stored font name and its FontNames value.
        /// </summary>
        FontNames GetFontId(string name);

        string GetFontName(FontNames font);

        string GetFontFamily(string font);

        bool IsClipboardVisible { get; }

        int FONT_STEP { get; }

        int MAX_FONT_SIZE { get; }

        int MIN_FONT_SIZE { get; }


        int DefaultFontSize { get; }

        string DefaultFontName { get; }

        int FontSize { get; set; }

        string FontName { get; set; }

        bool FontBold { get; set; }

        string StartupRedirect { get; set; }
        string SyncRedirect { get; set; }

        ViewTypeInfo BooksView { get; set; }
        ViewTypeInfo PapersView { get; set; }
        ViewTypeInfo PapersIssueView { get; set; }
        ViewTypeInfo AppsView { get; set; }
        ViewTypeInfo SearchView { get; set; }
        ViewTypeInfo ShelfView { get; set; }

        ViewSortInfo BookSort { get; set; }
        ViewSortInfo AppSort { get; set; }
        ViewSortInfo PaperSort { get; set; }
        ViewSortInfo PaperIssueSort { get; set; }
        ViewSortInfo ShelvesSort { get; set; }
        ViewSortInfo SearchSort { get; set; }

        ViewTypeInfo RecentView { get; set; }
        /// <summary>
        /// Categories get their view type and sort order through these lookups rather than through
        /// one fixed property each.
        /// </summary>
        ViewTypeInfo getCategoryView(CategoryInfo cat);
        ViewSortInfo getCategorySort(CategoryInfo cat);


        bool RestoreFromTrashWithoutPrompt { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        bool? ShowOnlyUnlimitedContentInCatalogue { get; set; }
    }
}

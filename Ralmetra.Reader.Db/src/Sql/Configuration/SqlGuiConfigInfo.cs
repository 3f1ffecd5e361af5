/*
 * Stores the reader's display settings (fonts, list views, sort orders, clipboard, redirects and a
 * few flags) as columns of the Gui table, reading and writing them through the base class with the
 * SELECT and UPDATE formats near the end. Each setting has a nullable or string backing field that
 * caches the first read. Getters query only while that cache is unset, and setters write to the
 * database first and then to the cache. View and sort settings are cached as enum values and
 * wrapped into ViewTypeInfo or ViewSortInfo on every get. Helper methods convert between font
 * display names, the FontNames enum and family strings, and pick a view or sort by category id.
 */
using System;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Mono.Data.Sqlite;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    class SqlGuiConfigInfo : ASqlSettingsDb, IGuiConfigInfo
    {
        private const string FONT_DEJAVU_SERIF = "DejaVu Serif";
        private const string FONT_GEORGIA = "Georgia";
        private const string FONT_FAMILY_SERIF = "serif";
        private const string FONT_FAMILT_SANS_SERIF = "sans-serif";
        private const string FONT_DEFAULT = "default";

        /// <summary>
        /// Matching is exact and case-sensitive against the three name constants. For example,
        /// "DejaVu Serif" gives "serif", while "dejavu serif" or any unlisted name falls to the
        /// default branch and throws NotSupportedException.
        /// </summary>
        public string GetFontFamily(string font)
        {
            switch (font)
            {
                case FONT_DEJAVU_SERIF:
                    return FONT_FAMILY_SERIF;
                case FONT_GEORGIA:
                    return FONT_FAMILT_SANS_SERIF;
                case FONT_DEFAULT:
                    return FONT_DEFAULT;
                default:
                    throw new NotSupportedException(font.ToString());
            }
        }
        /// <summary>
        /// Turns a display name into an enum member name by replacing spaces with underscores, then
        /// parses it ignoring case. For example, "dejavu serif" becomes "dejavu_serif", which
        /// resolves to FontNames.DejaVu_Serif. Any failure, including a null name failing inside
        /// Replace, is rethrown as a plain Exception carrying the name.
        /// </summary>
        public FontNames GetFontId(string name)
        {
            try
            {
                return (FontNames)Enum.Parse(typeof(FontNames), name.Replace(" ", "_"), true);
            }
            catch
            {
                throw new Exception("unknown font " + name);
            }
        }

        /// <summary>
        /// This is the reverse of GetFontId for the three listed members, so "DejaVu Serif" to
        /// DejaVu_Serif and back gives the same string. Any other enum value throws.
        /// </summary>
        public string GetFontName(FontNames font)
        {
            switch (font)
            {
                case FontNames.DejaVu_Serif:
                    return FONT_DEJAVU_SERIF;
                case FontNames.Georgia:
                    return FONT_GEORGIA;
                case FontNames.Default:
                    return FONT_DEFAULT;
                default:
                    throw new Exception("unknown font type " + font.ToString());
            }
        }

        /// <summary>
        /// With an internal constructor, only code in this assembly can create instances.
        /// </summary>
        internal SqlGuiConfigInfo() { }

        /// <summary>
        /// The default size and name are compile-time constants and are never read from the Gui
        /// table.
        /// </summary>
        public const int DEFAULT_FONT_SIZE = 20;

        public const string DEFAULT_FONT_NAME = "Droid Serif";

        public int DefaultFontSize { get { return DEFAULT_FONT_SIZE; } }

        public string DefaultFontName { get { return DEFAULT_FONT_NAME; } }

        /// <summary>
        /// A null value means the column has not been read yet. After the first get or set, the
        /// database is not queried again for this setting.
        /// </summary>
        private bool? clipVisible;
        public bool IsClipboardVisible
        {
            get
            {
                if(clipVisible != null)
                    return clipVisible.Value;
                clipVisible = getProperty<bool>("clipboard_visible");
                return clipVisible.Value;
            }
            set
            {
                // The write comes before the cache update, so if updateProperty throws, the cached
                // value keeps its previous state.
                updateProperty<bool>("clipboard_visible", value, false);
                clipVisible = value;
            }
        }

        /// <summary>
        /// These fixed bounds are used by the FontSize setter to clamp incoming values.
        /// </summary>
        public int FONT_STEP { get { return 1; } }
        public int MAX_FONT_SIZE { get { return 40; } }
        public int MIN_FONT_SIZE { get { return 8; } }

        private int? fontSize;
        public int FontSize
        {
            get
            {
                if (fontSize != null)
                    return fontSize.Value;
                fontSize = getProperty<int>("font_size");
                return fontSize.Value;
            }
            set
            {
                // Clamps the value into [MIN_FONT_SIZE, MAX_FONT_SIZE] before storing it. For
                // example, 50 becomes 40, 3 becomes 8, and 20 stays 20.
                value = Math.Min(MAX_FONT_SIZE, Math.Max(MIN_FONT_SIZE, value)); 
                updateProperty<int>("font_size", value, false);
                fontSize = value;
            }
        }

        /// <summary>
        /// Unlike the nullable caches, this one counts as unset when it is either null or empty, so
        /// a stored empty string is re-read on every get.
        /// </summary>
        private string fontName;
        public string FontName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.fontName))
                    return this.fontName;
                fontName = this.getProperty<string>("font_name");
                return fontName;
            }
            set
            {
                updateProperty<string>("font_name", value, false);
                fontName = value;
            }
        }

        private bool? fontBold;
        public bool FontBold
        {
            get
            {
                if (fontBold != null)
                    return fontBold.Value;
                fontBold = getProperty<bool>("font_bold");
                return fontBold.Value;
            }
            set
            {
                updateProperty<bool>("font_bold", value, false);
                fontBold = value;
            }
        }

        /// <summary>
        /// This uses the same null-or-empty rule as fontName, so an empty redirect is queried again
        /// on each access.
        /// </summary>
        private string startUrl;
        public string StartupRedirect
        {
            get
            {
                if (!string.IsNullOrEmpty(startUrl))
                    return startUrl;
                startUrl = this.getProperty<string>("startup_redirect");
                return startUrl;
            }
            set
            {
                updateProperty<string>("startup_redirect", value, false);
                startUrl = value;
            }
        }

        private string syncUrl;
        public string SyncRedirect
        {
            get
            {
                if (!string.IsNullOrEmpty(syncUrl))
                    return syncUrl;
                syncUrl = this.getProperty<string>("sync_redirect");
                return syncUrl;
            }
            set
            {
                updateProperty<string>("sync_redirect", value, false);
                syncUrl = value;
            }
        }

        /// <summary>
        /// This caches the enum, not the ViewTypeInfo. Every get builds its result through
        /// ViewTypeInfo.Get.
        /// </summary>
        private ItemViewType? booksView;

        public ViewTypeInfo BooksView
        {
            get
            {
                if (booksView != null)
                {
                    return ViewTypeInfo.Get(booksView.Value);
                }
                // The column holds an integer that is cast straight to ItemViewType. The cast does
                // not check whether the number is a defined member.
                booksView = (ItemViewType)getProperty<int>("books_view");
                return ViewTypeInfo.Get(booksView.Value);
            }
            set
            {
                // The database receives value.Id, but the cache keeps value.ViewType. After a
                // reload, the stored Id is cast back to ItemViewType, so the two must share a
                // numeric value for the setting to survive a restart unchanged.
                updateProperty<int>("books_view", value.Id,false);
                booksView = value.ViewType;
            }
        }

        private ItemViewType? papersView;

        public ViewTypeInfo PapersView
        {
            get
            {
                if (papersView != null)
                {
                    return ViewTypeInfo.Get(papersView.Value);
                }
                papersView = (ItemViewType)getProperty<int>("papers_view");
                return ViewTypeInfo.Get(papersView.Value);
            }
            set
            {
                updateProperty<int>("papers_view", value.Id,false);
                papersView = value.ViewType;
            }
        }

        private ItemViewType? papersIssueView;

        public ViewTypeInfo PapersIssueView
        {
            get
            {
                if (papersIssueView != null)
                {
                    return ViewTypeInfo.Get(papersIssueView.Value);
                }
                papersIssueView = (ItemViewType)getProperty<int>("papers_issue_view");
                return ViewTypeInfo.Get(papersIssueView.Value);
            }
            set
            {
                updateProperty<int>("papers_issue_view", value.Id,false);
                papersIssueView = value.ViewType;
            }
        }

        private ItemViewType? appsView;

        public ViewTypeInfo AppsView
        {
            get
            {
                if (appsView != null)
                {
                    return ViewTypeInfo.Get(appsView.Value);
                }
                appsView = (ItemViewType)getProperty<int>("apps_view");
                return ViewTypeInfo.Get(appsView.Value);
            }
            set
            {
                updateProperty<int>("apps_view", value.Id,false);
                appsView = value.ViewType;
            }
        }

       

        private ItemViewType? searchView;

        public ViewTypeInfo SearchView
        {
            get
            {
                // This is the same lazy load as BooksView with the null check inverted, so there
                // is a single return path through ViewTypeInfo.Get.
                if (searchView == null)
                {
                    searchView = (ItemViewType)getProperty<int>("search_view"); 
                }
                return ViewTypeInfo.Get(searchView.Value);
            }
            set
            {
                updateProperty<int>("search_view", value.Id,false);
                searchView = value.ViewType;
            }
        }

        private ItemViewType? recentView;

        public ViewTypeInfo RecentView
        {
            get
            {
                if (recentView == null)
                {
                    recentView = (ItemViewType)getProperty<int>("recent_view"); 
                }
                return ViewTypeInfo.Get(recentView.Value);
            }
            set
            {
                updateProperty<int>("recent_view", value.Id,false);
                recentView = value.ViewType;
            }
        }

        private ItemViewType? shelfView;

        public ViewTypeInfo ShelfView
        {
            get
            {
                if (shelfView == null)
                {
                    shelfView = (ItemViewType)getProperty<int>("shelf_view");
                }
                return ViewTypeInfo.Get(shelfView.Value);
            }
            set
            {
                updateProperty<int>("shelf_view", value.Id,false);
                shelfView = value.ViewType;
            }
        }

        /// <summary>
        /// Sort settings follow the view pattern. The cache holds ItemSortOrder, the column holds
        /// value.Id, and each get wraps the enum with ViewSortInfo.Get.
        /// </summary>
        private ItemSortOrder? bookSort;

        public ViewSortInfo BookSort
        {
            get
            {
                if (bookSort == null)
                {
                    bookSort = (ItemSortOrder)getProperty<int>("books_sort");
                }
                return ViewSortInfo.Get(bookSort.Value);
            }
            set
            {
                updateProperty<int>("books_sort", value.Id,false);
                // As with views, the Id written here is cast back to ItemSortOrder on the next
                // load, so it must equal the numeric value of value.SortOrder.
                bookSort = value.SortOrder;
            }
        }

        private ItemSortOrder? appSort;

        public ViewSortInfo AppSort
        {
            get
            {
                if (appSort == null)
                {
                    appSort = (ItemSortOrder)getProperty<int>("apps_sort");
                }
                return ViewSortInfo.Get(appSort.Value);
            }
            set
            {
                updateProperty<int>("apps_sort", value.Id,false);
                appSort = value.SortOrder;
            }
        }

        private ItemSortOrder? paperSort;

        public ViewSortInfo PaperSort
        {
            get
            {
                if (paperSort == null)
                {
                    paperSort = (ItemSortOrder)getProperty<int>("papers_sort");
                }
                return ViewSortInfo.Get(paperSort.Value);
            }
            set
            {
                updateProperty<int>("papers_sort", value.Id,false);
                paperSort = value.SortOrder;
            }
        }

        private ItemSortOrder? paperIssueSort;

        public ViewSortInfo PaperIssueSort
        {
            get
            {
                if (paperIssueSort == null)
                {
                    paperIssueSort = (ItemSortOrder)getProperty<int>("papers_issue_sort");
                }
                return ViewSortInfo.Get(paperIssueSort.Value);
            }
            set
            {
                updateProperty<int>("papers_issue_sort", value.Id,false);
                paperIssueSort = value.SortOrder;
            }
        }

        private ItemSortOrder? shelfSort;
        public ViewSortInfo ShelvesSort
        {
            get
            {
                if (shelfSort == null)
                {
                    shelfSort = (ItemSortOrder)getProperty<int>("shelves_sort");
                }
                return ViewSortInfo.Get(shelfSort.Value);
            }
            set
            {
                updateProperty<int>("shelves_sort", value.Id,false);
                shelfSort = value.SortOrder;
            }
        }

        private ItemSortOrder? searchSort;
        public ViewSortInfo SearchSort
        {
            get
            {
                if (searchSort == null)
                {
                    searchSort = (ItemSortOrder)getProperty<int>("search_sort");
                }
                return ViewSortInfo.Get(searchSort.Value);
            }
            set
            {
                updateProperty<int>("search_sort", value.Id,false);
                searchSort = value.SortOrder;
            }
        }

        /// <summary>
        /// Only category ids 1, 2 and 3 are handled. For example, a category with Id 2 returns
        /// BooksView, and an Id of 4 throws an Exception naming the id.
        /// </summary>
        public ViewTypeInfo getCategoryView(CategoryInfo cat)
        {
            switch (cat.Id)
            {
                case 1:
                    return AppsView;
                case 2:
                    return BooksView;
                case 3:
                    return PapersView;
            }
            throw new Exception("unknown category " + cat.Id);
        }

        /// <summary>
        /// This uses the same id mapping as getCategoryView but returns the matching sort setting.
        /// Unknown ids throw in the same way.
        /// </summary>
        public ViewSortInfo getCategorySort(CategoryInfo cat)
        {
            switch (cat.Id)
            {
                case 1:
                    return AppSort;
                case 2:
                    return BookSort;
                case 3:
                    return PaperSort;
            }
            throw new Exception("unknown category " + cat.Id);
        }

        private bool? restoreFromTrashWithoutPrompt;
        public bool RestoreFromTrashWithoutPrompt
        {
            get
            {
                if (restoreFromTrashWithoutPrompt != null)
                    return restoreFromTrashWithoutPrompt.Value;
                restoreFromTrashWithoutPrompt = getProperty<bool>("restore_from_trash_without_prompt");
                return restoreFromTrashWithoutPrompt.Value;
            }
            set
            {
                updateProperty<bool>("restore_from_trash_without_prompt", value, false);
                restoreFromTrashWithoutPrompt = value;
            }
        }

        

        /// <summary>
        /// Here {0} is replaced by a column name and the value is bound as :val. With no WHERE
        /// clause, the statement applies to every row in Gui.
        /// </summary>
        private const string UPDATE_QUERY_FORMAT = "UPDATE Gui SET {0} = :val;";
        /// <summary>
        /// This field is itself the public value, so null means both "not read yet" and "stored as
        /// NULL".
        /// </summary>
        private bool? showOnlyUnlimitedContentInCatalogue ;
        protected override string UpdateQueryFormat
        {
            get { return UPDATE_QUERY_FORMAT; }
        }

        /// <summary>
        /// {0} is again a column name. The statement reads that column from Gui with no row filter.
        /// </summary>
        private const string SELECT_QUERY_FORMAT = "SELECT {0} FROM Gui";
        protected override string SelectQueryFormat
        {
            get { return SELECT_QUERY_FORMAT; }
        }

        public bool? ShowOnlyUnlimitedContentInCatalogue
        {
            get
            {
                // Because a stored NULL leaves the field without a value, this lookup runs again
                // on every get until a non-null value is stored or assigned.
                if (!showOnlyUnlimitedContentInCatalogue.HasValue)
                    showOnlyUnlimitedContentInCatalogue = this.getPropertyNullable<bool>("show_only_unlimited_content_in_catalogue");
                return showOnlyUnlimitedContentInCatalogue;
            }
            set
            {
                // This is the only setter that writes a nullable type and passes true as the third
                // argument, so null can be assigned here.
                updateProperty<bool?>("show_only_unlimited_content_in_catalogue", value, true);
                showOnlyUnlimitedContentInCatalogue = value;
            }
        }
    }
}

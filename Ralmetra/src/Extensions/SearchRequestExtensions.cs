using Android.Content;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Sync.Catalogue;

namespace Ralmetra.Extensions
{
    /// <summary>
    /// The catalogue search the older app's start page shelves (MainScreenBooksFragment) load: the
    /// fields CatalogueGridFragment sets for its own search, with the sort, genre, phrase and count given.
    /// </summary>
    public static class SearchRequestExtensions
    {
        /// <summary>
        /// Whether the screen is dense enough (xxhdpi and up) to ask for the catalogue's biggest covers.
        /// </summary>
        public static bool NeedsBiggestImage(this Context context)
        {
            return context.Resources.DisplayMetrics.DensityDpi >= 480;
        }

        public static SearchRequest Create(this Context context, SortType sort, long? genreId = null, string pattern = null, int? count = null)
        {
            return new SearchRequest(CatalogueConsts.CatalogueHost)
            {
                Category = CategoryFilter.Both,
                IsColor = true,
                LanFilter = Config.Instance.Country,
                LanLocale = Config.Instance.LanLocale,
                UserName = Config.Instance.UserName,
                Sort = sort,
                GenreId = genreId,
                Pattern = pattern,
                AcceptedFormats = Reader.Native.Platform.Instance.NativeLib.SupportedFormats,
                AcceptsHybrid = Reader.Native.Platform.Instance.NativeLib.SupportsHybridIssues,
                Limit = count,
                Offset = 0
            };
        }
    }
}

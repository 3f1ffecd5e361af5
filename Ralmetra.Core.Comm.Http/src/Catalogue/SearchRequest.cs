using System;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Base of the catalogue calls that list items found under a path; by itself the catalogue
    /// search: the items of a category and genre matching a pattern, sorted, a page of them
    /// (offset and limit) in the formats and for the screen the device takes.
    /// </summary>
    public class SearchRequest : AbstractCatalogueRequest
    {
        public const string SEARCH_PATH = "search/";
        public const string CATALOGUE_ARG_SORT = "sort";
        public const string CATALOGUE_ARG_COLOR = "color";

        protected SearchRequest(string host, string path) : base(host, path)
        {
        }

        public SearchRequest(string host) : this(host, CatalogRootUrl + SEARCH_PATH)
        {
        }

        public string UserName
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public CategoryFilter Category
        {
            get { return (CategoryFilter)GetQueryArg<Int32>(CATALOGUE_ARG_CATEGORY); }
            set { SetQueryArg(CATALOGUE_ARG_CATEGORY, (Int32)value); }
        }

        public long? GenreId
        {
            get { return GetQueryArg<long?>(CATALOGUE_ARG_GENRE); }
            set { SetQueryArg(CATALOGUE_ARG_GENRE, value); }
        }

        public string Pattern
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_SEARCH); }
            set { SetQueryArg(CATALOGUE_ARG_SEARCH, value); }
        }

        public SortType Sort
        {
            get { return (SortType)GetQueryArg<Int32>(CATALOGUE_ARG_SORT); }
            set { SetQueryArg(CATALOGUE_ARG_SORT, (Int32)value); }
        }

        public string LanFilter
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LAN_FILTER); }
            set { SetQueryArg(CATALOGUE_ARG_LAN_FILTER, value); }
        }

        public int? Offset
        {
            get { return GetQueryArg<int?>(CATALOGUE_ARG_OFFSET); }
            set { SetQueryArg(CATALOGUE_ARG_OFFSET, value); }
        }

        public int? Limit
        {
            get { return GetQueryArg<int?>(CATALOGUE_ARG_LIMIT); }
            set { SetQueryArg(CATALOGUE_ARG_LIMIT, value); }
        }

        public bool IsColor
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_COLOR); }
            set { SetQueryArg(CATALOGUE_ARG_COLOR, value); }
        }

        public FileFormat AcceptedFormats
        {
            get { return (FileFormat)GetQueryArg<Int32>(CATALOGUE_ARG_FILE_TYPE); }
            set { SetQueryArg(CATALOGUE_ARG_FILE_TYPE, (Int32)value); }
        }

        public bool AcceptsHybrid
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_HYBRID); }
            set { SetQueryArg(CATALOGUE_ARG_HYBRID, value); }
        }

        // The older app's catalogue screens (Ralmetra) also narrow the search by these.
        public const string CATALOGUE_ARG_FREE = "free";
        public const string CATALOGUE_ARG_IGNORE_UNLIMITED = "ignoreunl";
        public const string CATALOGUE_ARG_AUDIO = "audio";
        public const string CATALOGUE_ARG_ICON = "icon";

        public bool? FreeOnly
        {
            get { return GetQueryArg<bool?>(CATALOGUE_ARG_FREE); }
            set { SetQueryArg(CATALOGUE_ARG_FREE, value); }
        }

        public int? MinCoverWidth
        {
            get { return GetQueryArg<int?>(DetailsRequest.CATALOGUE_ARG_COVER_WIDTH); }
            set { SetQueryArg(DetailsRequest.CATALOGUE_ARG_COVER_WIDTH, value); }
        }

        public bool OnlyUnlimited
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_UNLIMITED); }
            set { SetQueryArg(CATALOGUE_ARG_UNLIMITED, value); }
        }

        public bool IgnoreUnlimitedState
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_IGNORE_UNLIMITED); }
            set { SetQueryArg(CATALOGUE_ARG_IGNORE_UNLIMITED, value); }
        }

        public AudioContentFilter AudioFilter
        {
            get { return (AudioContentFilter)GetQueryArg<Int32>(CATALOGUE_ARG_AUDIO); }
            set { SetQueryArg(CATALOGUE_ARG_AUDIO, (Int32)value); }
        }

        public string LanLocale
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOCALE); }
            set { SetQueryArg(CATALOGUE_ARG_LOCALE, value); }
        }

        public IconSize IconSize
        {
            get { return (IconSize)GetQueryArg<Int32>(CATALOGUE_ARG_ICON); }
            set { SetQueryArg(CATALOGUE_ARG_ICON, (Int32)value); }
        }
    }

    /// <summary>
    /// The size of the covers a search lists.
    /// </summary>
    public enum IconSize
    {
        Small,
        Medium,
        Large,
        XLarge,
        XXLarge
    }
}

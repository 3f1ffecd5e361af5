namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// The details of one catalogue item (of a version, when given), for the user's language and
    /// screen, with a cover at least as wide as asked; a sample's details when asked.
    /// </summary>
    public class DetailsRequest : AbstractImageRequest
    {
        public const string DETAILS_PATH = "details/";
        public const string CATALOGUE_ARG_COVER_WIDTH = "cw";
        public const string CATALOGUE_ARG_SAMPLE = "sample";

        public DetailsRequest(string host)
            : base(host, CatalogRootUrl + DETAILS_PATH)
        {
        }

        public long ItemId
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }

        public long Version
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_VERSION); }
            set { SetQueryArg(CATALOGUE_ARG_VERSION, value); }
        }

        public string UserName
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public string LanLocale
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOCALE); }
            set { SetQueryArg(CATALOGUE_ARG_LOCALE, value); }
        }

        public bool IsColor
        {
            get { return GetQueryArg<bool>(SearchRequest.CATALOGUE_ARG_COLOR); }
            set { SetQueryArg(SearchRequest.CATALOGUE_ARG_COLOR, value); }
        }

        public int MinCoverWidth
        {
            get { return GetQueryArg<int>(CATALOGUE_ARG_COVER_WIDTH); }
            set { SetQueryArg(CATALOGUE_ARG_COVER_WIDTH, value); }
        }

        public bool IsSample
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_SAMPLE); }
            set { SetQueryArg(CATALOGUE_ARG_SAMPLE, value); }
        }
    }
}

/*
 * Builds the request for an item's issue archive at the catalogue root plus "issues/". It carries
 * login, id, version, paging, colour and language-filter values as query arguments, and unlike the
 * download requests it has no password property.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class ArchiveIssuesRequest : AbstractImageRequest
    {
        /// <summary>
        /// ARCHIVE_PATH is a const, so its position below this initializer does not matter. A
        /// non-const static declared later would still be null here.
        /// </summary>
        internal static string CATALOGUE_ARCHIVE_URL = CATALOGUE_ROOT_URL + ARCHIVE_PATH;
        public const string ARCHIVE_PATH = "issues/";

        public ArchiveIssuesRequest(string host)
            : base(host, CATALOGUE_ARCHIVE_URL)
        { }

        public string Login
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public long Id
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }

        public long Version
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_VERSION); }
            set { SetQueryArg(CATALOGUE_ARG_VERSION, value); }
        }

        /// <summary>
        /// Offset and Limit are int? rather than int, so null is a value they can carry, unlike the
        /// long and bool properties.
        /// </summary>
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
            // Uses the key defined on SearchRequest, so both requests send colour under the same
            // argument name.
            get { return GetQueryArg<bool>(SearchRequest.CATALOGUE_ARG_COLOR); }
            set { SetQueryArg(SearchRequest.CATALOGUE_ARG_COLOR, value); }
        }

        public string LanFilter
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LAN_FILTER); }
            set { SetQueryArg(CATALOGUE_ARG_LAN_FILTER, value); }
        }
    }
}

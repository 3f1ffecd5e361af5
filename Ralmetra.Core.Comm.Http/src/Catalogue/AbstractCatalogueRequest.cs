namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// A call of the catalogue service ({server}/svc/catalogue): the argument names its calls
    /// share and the roots of its paths.
    /// </summary>
    public abstract class AbstractCatalogueRequest : AbstractHttpRestRequest
    {
        public const string CATALOGUE_ROOT_URL = "";
        public const string OLD_CATALOGUE_ROOT_URL = "";

        public const string CATALOGUE_ARG_LOGIN = "login";
        public const string CATALOGUE_ARG_PASS = "pass";
        public const string CATALOGUE_ARG_ID = "id";
        public const string CATALOGUE_ARG_VERSION = "ver";
        public const string CATALOGUE_ARG_DEVICE = "dev";
        public const string CATALOGUE_ARG_SUBCRIPTION = "sub";
        public const string CATALOGUE_ARG_CATEGORY = "cat";
        public const string CATALOGUE_ARG_GENRE = "genre";
        public const string CATALOGUE_ARG_SEARCH = "q";
        public const string CATALOGUE_ARG_LOCALE = "locale";
        public const string CATALOGUE_ARG_LAN_FILTER = "lan";
        public const string CATALOGUE_ARG_FILE_TYPE = "ft";
        public const string CATALOGUE_ARG_HYBRID = "hybrid";
        public const string CATALOGUE_ARG_OFFSET = "offset";
        public const string CATALOGUE_ARG_LIMIT = "limit";
        public const string CATALOGUE_ARG_POINTS = "points";
        public const string CATALOGUE_ARG_UNLIMITED = "unl";
        public const string CATALOGUE_ARG_FORCE_STANDARD_PURCHASE = "std";
        public const string CATALOGUE_ARG_CHARGE_UNLIMITED_PAYMENT = "unlpay";
        public const string CATALOGUE_ARG_PROMO_CODE = "promo";

        /// <summary>
        /// The root of the catalogue's paths; a store's configurator sets it (both roots alike).
        /// </summary>
        public static string CatalogRootUrl { get; set; } = CATALOGUE_ROOT_URL;

        public static string OldCatalogueRootUrl { get; set; } = OLD_CATALOGUE_ROOT_URL;

        protected AbstractCatalogueRequest(string host, string path) : base(host, path)
        {
        }
    }
}

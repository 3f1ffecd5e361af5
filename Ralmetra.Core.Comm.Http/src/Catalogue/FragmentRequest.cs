using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class FragmentRequest : AbstractCatalogueRequest
    {
        public const string FRAGMENT_PATH = "fragment/";

        /// <summary>
        /// Static and mutable, so changing it affects every FragmentRequest built afterwards.
        /// </summary>
        internal static string CATALOGUE_FRAGMENT_URL = OldCatalogueRootUrl + "fragment/";

        public FragmentRequest(string host)
            : base(host, CATALOGUE_FRAGMENT_URL)
        {
        }

        public string Login
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        /// <summary>
        /// returns ebook_id (it is Id and version turned into one)
        /// compatibile with EbookContainer
        /// </summary>
        public Int64 Id
        {
            get { return (-1) * GetQueryArg<Int64>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, (-1) * value); }
        }

        /// <summary>
        /// returns only version, not ebook_id
        /// compatibile with EbookContainer
        /// </summary>
        public Int64 Version
        {
            get { return GetQueryArg<Int64>(CATALOGUE_ARG_VERSION); }
            set { SetQueryArg(CATALOGUE_ARG_VERSION, value); }
        }

        /// <summary>
        /// Empty on purpose here, so no argument is required before sending.
        /// </summary>
        protected override void ValidateQuery()
        {
            
        }


    }
}

/*
 * Base for catalogue download requests. Each subclass picks a URL under the catalogue root through
 * one of three constructors, and the shared properties read and write named query arguments
 * through the inherited GetQueryArg and SetQueryArg. Every request built from it reports that it
 * needs a logged user. ValidateQuery refuses to go on unless both login and password are
 * non-empty.
 */
using System;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public abstract class AbstractDownloadRequest : AbstractCatalogueRequest
    {
        /// <summary>
        /// DOWNLOAD_PATH is declared below this line, and that works because a const is fixed at
        /// compile time. A static field declared later would still be null at this point, and the
        /// URL would then be the root alone.
        /// </summary>
        internal static string CATALOGUE_DOWNLOAD_URL = CATALOGUE_ROOT_URL + DOWNLOAD_PATH;
        public const    string DOWNLOAD_SNOW          = "snow-download/";
        public const    string DOWNLOAD_NEW_PATH      = "download2/";
        public const    string DOWNLOAD_PATH_POST      = "download2/post/";
        public const    string DOWNLOAD_PATH          = "download/";
        public const    string PROMO_VALIDATION_PATH  = "promo/";
        public const long DOWNLOAD_ONLY_READ_ACCOUNT_DATA = -1;

        public AbstractDownloadRequest(string host) :
            base (host, CATALOGUE_DOWNLOAD_URL)
        {
        }

        /// <summary>
        /// The URL is plain concatenation of root and path, so any separator between them must
        /// already be part of one of the two strings.
        /// </summary>
        protected AbstractDownloadRequest(string host, string path, string root) :
            base(host, root + path)
        {
        }

        protected AbstractDownloadRequest(string host, string path) :
            base(host, CATALOGUE_ROOT_URL + path)
        {
        }

        public string Login
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public string Password
        {
            get { return GetQueryArg<string>(CATALOGUE_ARG_PASS); }
            set { SetQueryArg(CATALOGUE_ARG_PASS, value); }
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

        public long SubscriptionId
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_SUBCRIPTION); }
            set { SetQueryArg(CATALOGUE_ARG_SUBCRIPTION, value); }
        }

        public long DeviceId
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_DEVICE); }
            set { SetQueryArg(CATALOGUE_ARG_DEVICE, value); }
        }

        public override bool RequiresLoggedUser
        {
            get { return true; }
        }

        protected override void ValidateQuery()
        {
            // Login is checked first, so a request missing both values gets
            // LoginRequiredException. Null and empty strings are both rejected.
            if (string.IsNullOrEmpty(Login))
                throw new LoginRequiredException();
            if (string.IsNullOrEmpty(Password))
                throw new Exception("no password given");
        }
    }
}

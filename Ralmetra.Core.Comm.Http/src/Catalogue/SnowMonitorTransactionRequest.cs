/*
 * Builds a query for the state of a transaction, identified by login, password and a transaction
 * id.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class SnowMonitorTransactionRequest : AbstractCatalogueRequest
    {
        public const string PATH_STATE = "state/";

        /// <summary>
        /// The path is the current catalogue root, then "snow-download/", then "state/", and the
        /// base request method is left unchanged.
        /// </summary>
        public SnowMonitorTransactionRequest(string host) : base(host, CATALOGUE_ROOT_URL + "snow-download/" + PATH_STATE)
        {
        }

        public string Login
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_LOGIN); }
            set { SetQueryArg(CATALOGUE_ARG_LOGIN, value); }
        }

        public string Password
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_PASS); }
            set { SetQueryArg(CATALOGUE_ARG_PASS, value); }
        }

        public string Guid
        {
            // The id is kept as a string under the general CATALOGUE_ARG_ID key.
            get { return GetQueryArg<String>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }
    }
}

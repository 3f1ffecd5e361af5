/*
 * Builds an account deletion request, checking its credentials and device id before setting them
 * as inherited POST arguments.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class DeleteAccountRequest : AbstractDownloadRequest
    {
        public const String DELETE_ACCOUNT = "delete-account/";

        public DeleteAccountRequest(string host, string login, string pass, Int64 devId)
            : base (host, DELETE_ACCOUNT)
        {
            // An empty login also throws ArgumentNullException, with the argument key as the
            // parameter name.
            if (String.IsNullOrEmpty(login))
                throw new ArgumentNullException(CATALOGUE_ARG_LOGIN);

            if (String.IsNullOrEmpty(pass))
                throw new ArgumentNullException(CATALOGUE_ARG_PASS);

            // Zero and negative ids such as -5 are rejected.
            if(devId <= 0)
                throw new ArgumentOutOfRangeException("devId");

            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
            
            Password = pass;
            Login = login;
            DeviceId = devId;
        }
    }
}

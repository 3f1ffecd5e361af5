/*
 * Starts an unlimited subscription through an external service, sending the service as a Domain
 * name string plus a free-form data string.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class StartWithExtServiceReq : StartUnlimitedReq
    {
        public StartWithExtServiceReq(string host) :
            base(host, "unlimited/start/external/")
        {
        }

        public Domain ServiceName
        {
            // An unset or empty argument gives default(Domain), the value 0. Any other text is
            // parsed case-insensitively, so "Abc" and "abc" match the same member. Text that names
            // no member and is not a number throws ArgumentException.
            get
            {
                string name       = GetQueryArg<string>(ARG_EXTERNAL_SERVICE);
                Domain serviceEnum= default(Domain);
                if (!string.IsNullOrEmpty(name))
                    serviceEnum = (Domain)Enum.Parse(typeof(Domain), name, true);
                return serviceEnum;
            }
            // ToString gives the member name, or digits for an undefined value, and the getter
            // parses both forms back.
            set { SetQueryArg(ARG_EXTERNAL_SERVICE, value.ToString()); }
        }

        public string ServiceData
        {
            get { return GetQueryArg<string>(ARG_EXTERNAL_SERVICE_DATA); }
            set { SetQueryArg(ARG_EXTERNAL_SERVICE_DATA, value); }
        }
    }
}

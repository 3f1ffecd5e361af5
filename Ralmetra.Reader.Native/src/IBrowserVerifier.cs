/*
 * Contract for checking a requested Url and adjusting a response dictionary, switched on and off
 * through Enabled.
 */
using System.Collections.Generic;

using Ralmetra.Core.Comm.Http;

namespace Ralmetra.Reader.Native
{
	public interface IBrowserVerifier
    {
        bool Enabled { get; set; }
        bool authenticate(Url reqUrl);
        void modifyResponse(Dictionary<string, string> arg);
    }
}

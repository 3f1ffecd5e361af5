/*
 * Client that retrieves the list of device codes and changes the device code, each returning a
 * Result.
 */
using System.Collections.Generic;
using System.Net.Http;
using Ralmetra.Mobile.Common.Sync;

namespace Ralmetra.Mobile.Common.Sync
{
    public interface IDeviceRestoreClient
    {
        Result<IEnumerable<string>> RetrieveDeviceCode();
        Result<System.Reactive.Unit> ChangeDeviceCode(string code);
    }
}

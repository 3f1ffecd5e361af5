/*
 * Asks the core server over SSL for the device codes tied to the stored account, and changes one
 * of them, using credentials held in Config. Each method wraps its work in Result.Do, so a failed
 * connection or request comes back as a failed result rather than a thrown exception. Every call
 * opens its own SslCoreWrapper and disposes it before returning.
 */
using System.Collections.Generic;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Native;
using Build = Android.OS.Build;

namespace Ralmetra.Mobile.Shared
{
    using Platform = Ralmetra.Reader.Native.Platform;

    /// <summary>
    /// Talks to the core server over SSL using the stored account credentials.
    /// </summary>
    internal class DeviceRestoreClient : IDeviceRestoreClient
    {
        public Result<IEnumerable<string>> RetrieveDeviceCode()
        {
            return Result.Do(() => {
                IEnumerable<string> deviceCodes;
                // Opens a new connection for each call and disposes it even when the request
                // fails.
                using (var sslCoreWrapper = new SslCoreWrapper(Config.Instance.ServerAddress, Config.Instance.CoreServerPort))
                {
                    // The Android manufacturer and model are sent along with the user name and
                    // password.
                    deviceCodes = sslCoreWrapper
                        .RetrieveDeviceCode(Config.Instance.UserName, Config.Instance.Password, Build.Manufacturer, Build.Model);
                }
                return deviceCodes;
            });
        }

        public Result<System.Reactive.Unit> ChangeDeviceCode(string code)
        {
            return Result.Do(() =>
            {
                using (var sslCoreWrapper = new SslCoreWrapper(Config.Instance.ServerAddress, Config.Instance.CoreServerPort))
                {
                    // Both codes come from NativeLib.DeviceCode: the old one from the caller's
                    // code, the new one from a null argument.
                    var request = new ChangeDeviceCodeRequest
                    {
                        UserName = Config.Instance.UserName,
                        Password = Config.Instance.Password,
                        DeviceId = Config.Instance.DeviceId,
                        OldDeviceCode = Platform.Instance.NativeLib.DeviceCode(code),
                        NewDeviceCode = Platform.Instance.NativeLib.DeviceCode(null)
                    };
                    // The call returns nothing, so success yields a Unit result.
                    sslCoreWrapper.ChangeDeviceCode(request);
                }
            });
        }
    }
}

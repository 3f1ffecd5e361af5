using System;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Mobile.Common.Settings;

namespace Ralmetra.Mobile.Common.Sync
{
    /// <summary>
    /// Brings back a device whose stored device id no longer decrypts with this device's code (the
    /// code changed, e.g. after a system update): the codes the account used are asked from the
    /// server, the one the stored data was encrypted with is looked for, the publications' keys
    /// and the device id are encrypted again with the current code, and the server is told the new
    /// code. Each step is reported on the stream, which ends with the outcome.
    /// </summary>
    public class DeviceRestoreService : IDeviceRestoreService
    {
        private readonly IConfigWrapper _config;
        private readonly IDeviceRestoreClient _client;

        public DeviceRestoreService(IConfigWrapper config, IDeviceRestoreClient client)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public IObservable<RestoreDeviceResult> TryRestoreDevice()
        {
            return Observable.Create<RestoreDeviceResult>(observer =>
            {
                observer.OnNext(Restore(observer));
                observer.OnCompleted();
                return System.Reactive.Disposables.Disposable.Empty;
            });
        }

        private RestoreDeviceResult Restore(IObserver<RestoreDeviceResult> observer)
        {
            if (_config.IsCryptOk())
            {
                return RestoreDeviceResult.NoNeedToReEncrypt;
            }

            observer.OnNext(RestoreDeviceResult.RequireReEncryption);
            var codes = _client.RetrieveDeviceCode();
            if (codes.IsError)
            {
                return RestoreDeviceResult.NetworkError;
            }

            var code = codes.ValueOr(Enumerable.Empty<string>()).FirstOrDefault(_config.CanCryptWithCode);
            if (code == null)
            {
                return RestoreDeviceResult.NoValidCodeError;
            }

            observer.OnNext(RestoreDeviceResult.ReEncryptionInProgress);
            if (_config.GetPublicationRestoreService(code).RestorePublications().IsError
                || !_config.RestoreDeviceId(code).ValueOr(false))
            {
                return RestoreDeviceResult.EncryptionError;
            }

            return _client.ChangeDeviceCode(code).IsError ? RestoreDeviceResult.NetworkError : RestoreDeviceResult.RestoreSuccess;
        }
    }
}

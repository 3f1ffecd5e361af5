/*
 * Lists the possible outcomes of restoring a device and declares an attempt that reports one of
 * them as an observable.
 */
using System;

namespace Ralmetra.Mobile.Common.Sync
{
    public enum RestoreDeviceResult
    {
        NoNeedToReEncrypt,
        RestoreSuccess,
        NetworkError,
        EncryptionError,
        NoValidCodeError,
        ReEncryptionInProgress,
        RequireReEncryption
    }
    public interface IDeviceRestoreService
    {
        IObservable<RestoreDeviceResult> TryRestoreDevice();
    }
}

using System.Reactive;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle user manager
/// </summary>
public interface IKindleUserManager
{
    /// <summary>
    /// Activate Kindle device
    /// </summary>
    /// <param name="serialNumber">Device serial number</param>
    /// <param name="login">Account login</param>
    /// <param name="password">Account password</param>
    /// <returns>Activation response or an error</returns>
    Option<ActivationUnlimitedResponse, DeviceActivationError> ActivateKindleDevice(
        KindleDeviceSerialNumber serialNumber, string login, string password);

    /// <summary>
    /// Check account login
    /// </summary>
    Option<LoginUnlimitedResponse, KindleCheckLoginErrorCode> CheckLogin(string login, string password);

    /// <summary>
    /// Is device activated
    /// </summary>
    bool IsDeviceActivated();

    /// <summary>
    /// Logout stream. After notify event about logout.
    /// </summary>
    /// <returns>Response unit</returns>
    IObservable<Option<Unit, KindleLogoutError>> Logout();

    /// <summary>
    /// True if logout is running
    /// </summary>
    IObservable<bool> LogoutInProgress { get; }
}

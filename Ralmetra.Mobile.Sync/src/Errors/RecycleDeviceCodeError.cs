/*
 * Error codes a device recycle operation can report.
 */
namespace Ralmetra.Mobile.Sync.Errors;

public enum RecycleDeviceCodeError
{
    AlreadyInProgress,
    DeviceIsNotActivated,
    ProtocolError,
    GeneralError,
    RecycleError
}

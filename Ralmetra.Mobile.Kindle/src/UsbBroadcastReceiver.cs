using Android.Content;
using Android.Hardware.Usb;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Kindle.Events;
using Optional;

namespace Ralmetra.Mobile.Kindle
{
    /// <summary>
    /// Turns the USB broadcasts MainActivity registers for (the app's permission answer, a device
    /// attached or detached) into UsbEvents on the shared EventsHub; an intent without a device is
    /// only logged.
    /// </summary>
    public class UsbBroadcastReceiver : BroadcastReceiver
    {
        public const string ActionUsbPermission = "com.ralmetra.ACTION_USB_PERMISSION";

        public override void OnReceive(Context context, Intent intent)
        {
            GetDevice(intent).Match(
                device =>
                {
                    this.LogDebug($"OnReceive {intent.Action} vendorId={device.VendorId}");
                    switch (intent.Action)
                    {
                        case ActionUsbPermission:
                            UsbEvents.PermissionResponse.Publish(
                                intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false),
                                device.VendorId);
                            break;
                        case "android.hardware.usb.action.USB_DEVICE_ATTACHED":
                            UsbEvents.DeviceAttached.Publish(device.VendorId);
                            break;
                        case "android.hardware.usb.action.USB_DEVICE_DETACHED":
                            UsbEvents.DeviceDetached.Publish(device.VendorId);
                            break;
                    }
                },
                () => this.LogDebug($"OnReceive {intent.Action} without a device"));
        }

        private static Option<UsbDevice> GetDevice(Intent intent) =>
            (intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice).SomeNotNull();
    }
}

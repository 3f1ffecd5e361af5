using System.Linq;
using Android.Content;
using Android.Hardware.Usb;
using Optional;
using Optional.Collections;

namespace Ralmetra.Mobile.Kindle.Extensions
{
	/// <summary>
	/// USB access through a context: the USB manager, and the attached reader found by its vendor id.
	/// </summary>
	public static class ContextExtensions
	{
		public static Option<UsbManager> GetUsbManager(this Context context) =>
			(context.GetSystemService(Context.UsbService) as UsbManager).SomeNotNull();

		/// <summary>
		/// The first attached USB device whose vendor id is the reader's; None when no manager or
		/// no such device.
		/// </summary>
		public static Option<UsbDevice> GetAttachedKindleDevice(this Context context) =>
			context.GetUsbManager().FlatMap(manager =>
				manager.DeviceList.Values.FirstOrNone(device => device.VendorId == KindleDeviceDetector.KindleVendorId));
	}
}

/*
 * Payload types for USB permission results and device attach and detach, published through
 * EventsHub. Each has a private constructor, so instances come only from its static Publish, which
 * wraps the values and hands them to EventsHub.Publish. KindleConnectionHandler listens for
 * DeviceAttached and checks VendorId with the device detector.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Kindle.Events
{
	public static class UsbEvents
	{
		public class PermissionResponse
		{
			private PermissionResponse(bool isGranted, int vendorId)
			{
				IsGranted = isGranted;
				VendorId = vendorId;
			}

			public bool IsGranted { get; }
			public int VendorId { get; }

			public static void Publish(bool isGranted, int vendorId)
			{
				EventsHub.Publish(new PermissionResponse(isGranted, vendorId));
			}
		}

		public class DeviceAttached
		{
			private DeviceAttached(int vendorId)
			{
				VendorId = vendorId;
			}

			public int VendorId { get; }

			public static void Publish(int vendorId)
			{
				EventsHub.Publish(new DeviceAttached(vendorId));
			}
		}

		public class DeviceDetached
		{
			private DeviceDetached(int vendorId)
			{
				VendorId = vendorId;
			}

			public int VendorId { get; }

			public static void Publish(int vendorId)
			{
				EventsHub.Publish(new DeviceDetached(vendorId));
			}
		}
	}
}

// Stand-in for Mono.Android's Android.Hardware.Usb.UsbManager: the devices the host attaches; a
// permission request is answered by the host (it grants or refuses and the answer goes back to
// the app as the pending intent's broadcast with ExtraPermissionGranted and the device).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Hardware.Usb
{
	public partial class UsbManager : Java.Lang.Object
	{
		public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
		public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
		public const string ExtraPermissionGranted = "permission";
		public const string ExtraDevice = "device";

		static readonly Dictionary<string, UsbDevice> Attached = new Dictionary<string, UsbDevice>();
		static readonly HashSet<string> Permitted = new HashSet<string>();
		static readonly List<(UsbDevice Device, PendingIntent Intent)> Requests = new List<(UsbDevice, PendingIntent)>();

		/// <summary>Raised on each permission request, for the host to answer through AnswerPermission.</summary>
		internal static event Action<UsbDevice> PermissionRequested;

		public IDictionary<string, UsbDevice> DeviceList
		{
			get { lock (Attached) return new Dictionary<string, UsbDevice>(Attached); }
		}

		public bool HasPermission(UsbDevice device) => Granted(device);

		public void RequestPermission(UsbDevice device, PendingIntent pi)
		{
			lock (Attached)
			{
				Requests.Add((device, pi));
			}

			PermissionRequested?.Invoke(device);
		}

		internal static bool Granted(UsbDevice device)
		{
			lock (Attached)
			{
				return Permitted.Contains(device.DeviceName);
			}
		}

		internal static UsbDevice Attach(string deviceName, int vendorId, int productId, string serialNumber, string productName, string manufacturerName)
		{
			var device = new UsbDevice(deviceName, vendorId, productId, serialNumber, productName, manufacturerName);
			lock (Attached)
			{
				Attached[deviceName] = device;
			}

			return device;
		}

		internal static void Detach(string deviceName)
		{
			lock (Attached)
			{
				Attached.Remove(deviceName);
				Permitted.Remove(deviceName);
			}
		}

		/// <summary>The user's answer to the pending requests for a device: each request's pending intent is sent with it.</summary>
		internal static void AnswerPermission(UsbDevice device, bool granted)
		{
			List<PendingIntent> answered;
			lock (Attached)
			{
				if (granted)
				{
					Permitted.Add(device.DeviceName);
				}

				answered = Requests.Where(request => request.Device.DeviceName == device.DeviceName).Select(request => request.Intent).ToList();
				Requests.RemoveAll(request => request.Device.DeviceName == device.DeviceName);
			}

			foreach (var pendingIntent in answered)
			{
				var intent = new Intent(pendingIntent.Intent);
				intent.PutExtra(ExtraDevice, device);
				intent.PutExtra(ExtraPermissionGranted, granted);
				pendingIntent.Context.SendBroadcast(intent);
			}
		}
	}
}

// Stand-in for Mono.Android's Android.Hardware.Usb.UsbDevice: a device the host attaches.
namespace Android.Hardware.Usb
{
	public partial class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
	{
		public const string ExtraDevice = "device";

		internal UsbDevice(string deviceName, int vendorId, int productId, string serialNumber, string productName, string manufacturerName)
		{
			DeviceName = deviceName;
			VendorId = vendorId;
			ProductId = productId;
			SerialNumber = serialNumber;
			ProductName = productName;
			ManufacturerName = manufacturerName;
		}

		public string DeviceName { get; }
		public int VendorId { get; }
		public int ProductId { get; }
		public int DeviceId => DeviceName.GetHashCode();
		public string ProductName { get; }
		public string ManufacturerName { get; }

		/// <summary>Readable only once the app holds permission for the device (Android 10+); empty before.</summary>
		public string SerialNumber
		{
			get => UsbManager.Granted(this) ? _serialNumber : null;
			private set => _serialNumber = value;
		}

		string _serialNumber;
	}
}

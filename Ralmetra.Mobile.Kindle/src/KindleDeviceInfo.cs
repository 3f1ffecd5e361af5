using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Mobile.Kindle
{
	/// <summary>
	/// Serial number of a reader and the tree URI of its storage where the serial file was found
	/// or stored.
	/// </summary>
	public class KindleDeviceInfo : IKindleDeviceInfo
	{
		public KindleDeviceInfo(KindleDeviceSerialNumber serialNumber, string path)
		{
			SerialNumber = serialNumber;
			Path = path;
		}

		public KindleDeviceSerialNumber SerialNumber { get; }
		public string Path { get; }
	}
}

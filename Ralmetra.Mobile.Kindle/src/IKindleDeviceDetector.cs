/*
 * Contract for detecting an attached Kindle and validating USB vendor ids.
 */
namespace Ralmetra.Mobile.Kindle
{
	public interface IKindleDeviceDetector
	{
		bool CanDetect { get; }

		bool IsDeviceAttached();

		bool IsValidVendorId(int vendorId);
	}
}

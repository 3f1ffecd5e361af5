/*
 * Contract for checking whether the mobile OS supports Kindle features.
 */
namespace Ralmetra.Mobile.Kindle
{
	public interface IKindleAvailabilityService
	{
		bool IsSupportedMobileOs();
	}
}

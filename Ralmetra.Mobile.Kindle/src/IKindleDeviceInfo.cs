/*
 * Contract exposing an attached Kindle's serial number and its path.
 */
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Mobile.Kindle
{
	public interface IKindleDeviceInfo
	{
		KindleDeviceSerialNumber SerialNumber { get; }
		string Path { get; }
	}
}

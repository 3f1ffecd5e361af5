/*
 * Contract for reading, storing and detecting a Kindle serial number, with Option results standing
 * for absence.
 */
using System.Threading.Tasks;
using Ralmetra.Kindle.Common.Data;
using Optional;

namespace Ralmetra.Mobile.Kindle
{
	public interface IKindleSerialNumberManager
	{
		Option<KindleDeviceInfo> ReadSerialNumberFromFile(string path);
		Option<string> StoreSerialNumberInFile(string path, KindleDeviceSerialNumber serialNumber);
		Task<Option<string>> DetectSerialNumber();
	}
}

/*
 * Contract for one publication on the device: its remote id, file path and title.
 */
namespace Ralmetra.Kindle.Common.Data
{
	public interface IKindlePublicationOnDevice
	{
		long RemoteId { get; }
		string FilePath { get; }
		string Title { get; }
	}
}

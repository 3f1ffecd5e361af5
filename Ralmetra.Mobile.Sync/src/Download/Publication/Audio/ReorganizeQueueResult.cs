/*
 * Carries the audio download items that a queue reorganization added and removed; both sequences
 * must be non-null, and a null one throws ArgumentNullException when the object is constructed.
 */
namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

public class ReorganizeQueueResult(IEnumerable<AudioFileDownloadItem> newAddedItems,
							 IEnumerable<AudioFileDownloadItem> removedItems)
{
    public IEnumerable<AudioFileDownloadItem> NewAddedItems { get; } = newAddedItems ??
                                                                       throw new ArgumentNullException(nameof(newAddedItems)) ;
    public IEnumerable<AudioFileDownloadItem> RemovedItems { get; } = removedItems ?? 
                                                                      throw new ArgumentNullException(nameof(removedItems)) ;
}

/*
 * Immutable snapshot of one audio file's download state, keyed by book id and file index, with its
 * progress, downloaded flag and queue membership. Equality compares all five values, so two
 * snapshots of the same file differ as soon as progress or a flag changes.
 */
namespace Ralmetra.Mobile.AudioPlayer.Notification
{
	public class AudioFileNotification
	{
	    public AudioFileNotification(long audioBookId, int fileIndex, int downloadProgress, bool isDownloaded, bool isInDownloadQueue)
	    {
	        AudioBookId = audioBookId;
	        FileIndex = fileIndex;
	        DownloadProgress = downloadProgress;
	        IsDownloaded = isDownloaded;
	        IsInDownloadQueue = isInDownloadQueue;
	    }

	    public long AudioBookId { get; }
	    public int FileIndex { get; }
	    public int DownloadProgress { get; }
	    public bool IsDownloaded { get; }
	    public bool IsInDownloadQueue { get; }

	    public override bool Equals(object obj)
	    {
	        if (obj == null)
	        {
	            return false;
	        }

	        var other = obj as AudioFileNotification;

	        if (other == null)
	        {
	            return false;
	        }

	        return AudioBookId == other.AudioBookId && FileIndex == other.FileIndex &&
	               DownloadProgress == other.DownloadProgress && IsDownloaded == other.IsDownloaded &&
	               IsInDownloadQueue == other.IsInDownloadQueue;
	    }

	    public override int GetHashCode()
	    {
	        // XOR of all five field hashes, matching Equals, so equal snapshots always hash alike.
	        return AudioBookId.GetHashCode() ^ FileIndex.GetHashCode() ^ DownloadProgress.GetHashCode() ^ IsDownloaded.GetHashCode() 
            ^ IsInDownloadQueue.GetHashCode();
	    }
	}
}

/*
 * Settable record for one entry of an audiobook's file list, carrying AudiobookRemoteId and a
 * FileIndex plus local path, download state and progress, length, title and size.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Audio
{
    public class AudioTocDto
    {
        public long AudiobookRemoteId { get; set; }
        public int FileIndex { get; set; }
        public string LocalFilePath { get; set; }
        public bool IsDownloaded { get; set; }
        public int DownloadProgress { get; set; }
        public int TotalSeconds { get; set; }
        public string Title { get; set; }
        public long Size { get; set; }
    }
}

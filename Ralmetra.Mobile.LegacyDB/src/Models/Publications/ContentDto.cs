/*
 * Settable record for one content file of a VersionId, with its order, Size and DownloadedSize,
 * hash bytes and ContentType.
 */
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.LegacyDB.Models.Publications
{
    public class ContentDto
    {
        public long VersionId { get; set; }
        public string FileName { get; set; }
        public int Order { get; set; }
        public int Size { get; set; }
        public int DownloadedSize { get; set; }
        public byte[] Hash { get; set; }
        public ContentType ContentType { get; set; }
    }
}

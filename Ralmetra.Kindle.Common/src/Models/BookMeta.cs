using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>A book of the user's plan as the database keeps it.</summary>
    public class BookMeta
    {
        public long Id { get; set; }
        public long AvailableVersion { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public long WordCount { get; set; }
        public string RemoteCoverUrl { get; set; }
        public long? TotalSize { get; set; }
        public long Mobi6TextLength { get; set; }
        public long? Kf8TextLength { get; set; }
        public bool TextLengthDetected { get; set; }
        public long? LastKnownReadingPoint { get; set; }
        public DeviceBookStatus DeviceStatus { get; set; }
        public bool WasDownloaded { get; set; }
        public bool IsTrashed { get; set; }

        public PublicationId ToPublicationId() => new PublicationId { DocumentId = Id, Version = AvailableVersion };

        public override string ToString() => $"{Id} \"{Title}\" ({DeviceStatus})";
    }
}

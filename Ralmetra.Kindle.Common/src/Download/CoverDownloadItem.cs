using System;
using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Common.Download
{
    /// <summary>One book's cover: downloaded into DestinationFileName + ".part", then moved. Equal when book, source and priority are.</summary>
    public sealed class CoverDownloadItem : IPriorityDownloadItem<int>
    {
        public CoverDownloadItem(long bookId, Uri sourceUri, string destinationFileName, int priority = 0)
        {
            PublicationId = bookId;
            SourceUri = sourceUri;
            DestinationFileName = destinationFileName;
            Priority = priority;
        }

        public long PublicationId { get; }
        public Uri SourceUri { get; }
        public string DestinationFileName { get; }
        public string TempDestinationFileName => DestinationFileName + ".part";
        public int Priority { get; }

        public object Clone() => new CoverDownloadItem(PublicationId, SourceUri, DestinationFileName, Priority);

        public override bool Equals(object obj) =>
            obj is CoverDownloadItem other && PublicationId == other.PublicationId && Equals(SourceUri, other.SourceUri) && Priority == other.Priority;

        public override int GetHashCode() => HashCode.Combine(PublicationId, SourceUri, Priority);

        public override string ToString() => $"{nameof(DestinationFileName)}: {DestinationFileName}, {nameof(SourceUri)}: {SourceUri}";
    }
}

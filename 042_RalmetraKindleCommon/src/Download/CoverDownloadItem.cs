using System;
using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Common.Download
{
    /// <summary>One book's cover: downloaded into DestinationFileName + ".part", then moved. Equal when book, source and priority are.</summary>
    public sealed class CoverDownloadItem : IPriorityDownloadItem<int>
    {
        public CoverDownloadItem(long bookId, Uri sourceUri, string destinationFileName, int priority = 0)
        {
            BookId = bookId;
            SourceUri = sourceUri;
            DestinationFileName = destinationFileName;
            Priority = priority;
        }

        public long BookId { get; }
        public Uri SourceUri { get; }
        public string DestinationFileName { get; }
        public string TempDestinationFileName => DestinationFileName + ".part";
        public int Priority { get; }

        public object Clone() => new CoverDownloadItem(BookId, SourceUri, DestinationFileName, Priority);

        public override bool Equals(object obj) =>
            obj is CoverDownloadItem other && BookId == other.BookId && Equals(SourceUri, other.SourceUri) && Priority == other.Priority;

        public override int GetHashCode() => HashCode.Combine(BookId, SourceUri, Priority);

        public override string ToString() => $"{nameof(DestinationFileName)}: {DestinationFileName}, {nameof(SourceUri)}: {SourceUri}";
    }
}

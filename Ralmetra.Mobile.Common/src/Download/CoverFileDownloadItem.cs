using System;
using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Common.Download
{
    /// <summary>
    /// One cover image, read from its address and written to the shelf's cover file. Two items are
    /// equal when they read the same address into the same file.
    /// </summary>
    public class CoverFileDownloadItem : IFileDownloadItem
    {
        public CoverFileDownloadItem(string sourceUrl, string destinationFileName)
        {
            SourceUri = new Uri(sourceUrl);
            DestinationFileName = destinationFileName ?? throw new ArgumentNullException(nameof(destinationFileName));
        }

        public Uri SourceUri { get; }

        public string DestinationFileName { get; }

        public object Clone() => new CoverFileDownloadItem(SourceUri.ToString(), DestinationFileName);

        public override bool Equals(object obj) =>
            obj is CoverFileDownloadItem other && Equals(other.SourceUri, SourceUri) && other.DestinationFileName == DestinationFileName;

        public override int GetHashCode() => HashCode.Combine(SourceUri, DestinationFileName);

        public override string ToString() => $"{SourceUri} -> {DestinationFileName}";
    }
}

using System;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// One thing to download, read from its source address. A clone stands for the same item.
    /// </summary>
    public interface IDownloadItem : ICloneable
    {
        Uri SourceUri { get; }
    }
}

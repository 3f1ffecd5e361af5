namespace Daltevan.DownloadManager
{
    /// <summary>
    /// A file item queued by priority: a larger value is downloaded first.
    /// </summary>
    public interface IPriorityDownloadItem<out TPriority> : IFileDownloadItem
    {
        TPriority Priority { get; }
    }
}

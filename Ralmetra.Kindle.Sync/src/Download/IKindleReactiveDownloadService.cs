using System.Reactive;
using Ralmetra.Kindle.Sync.Errors;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// Kindle reactive download service
/// </summary>
public interface IKindleReactiveDownloadService<TE, T> : IDisposable
    where TE : KindleApplicationError
    where T : KindleDownloadItem
{
    /// <summary>
    /// Support download info
    /// </summary>
    IObservable<KindleDownloadInfo<TE, T>> DownloadEventStream { get; }

    /// <summary>
    /// Download queue
    /// </summary>
    ISet<Guid> DownloadQueue { get; }

    /// <summary>
    /// Event stream of empty queue
    /// </summary>
    IObservable<Unit> DownloadQueueEmptyStream { get; }
}

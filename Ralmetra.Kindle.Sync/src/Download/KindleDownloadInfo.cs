using Optional;
using Ralmetra.Kindle.Sync.Errors;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// The state of one Kindle download as a download service tells it: queued, downloading, finished,
/// failed (with its error) or cancelled, with the download item where the service had one.
/// </summary>
public class KindleDownloadInfo<TE, T>
    where TE : KindleApplicationError
    where T : KindleDownloadItem
{
    private KindleDownloadInfo(Guid localId, KindleDownloadState state, Option<T> source, Option<TE> error)
    {
        LocalId = localId;
        State = state;
        Source = source;
        Error = error;
    }

    public static KindleDownloadInfo<TE, T> AddedToQueue(Guid localId) =>
        new(localId, KindleDownloadState.AddedToQueue, Option.None<T>(), Option.None<TE>());

    public static KindleDownloadInfo<TE, T> Downloading(T source) =>
        new(source.LocalId, KindleDownloadState.Downloading, source.Some(), Option.None<TE>());

    public static KindleDownloadInfo<TE, T> Finished(Guid localId, Option<T> source) =>
        new(localId, KindleDownloadState.Finished, source, Option.None<TE>());

    public static KindleDownloadInfo<TE, T> Failed(Guid localId, Option<T> source, TE error) =>
        new(localId, KindleDownloadState.DownloadError, source, error.Some());

    public static KindleDownloadInfo<TE, T> Cancelled(Guid localId, Option<T> source) =>
        new(localId, KindleDownloadState.DownloadCancel, source, Option.None<TE>());

    public Guid LocalId { get; }

    public KindleDownloadState State { get; }

    public Option<T> Source { get; }

    public Option<TE> Error { get; }

    public override string ToString() => $"{LocalId} {State} {Error}";
}

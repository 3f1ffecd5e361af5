using Optional;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// What a download service tells about one item: its state, the error of a failed download and,
/// where the service had it, the download item.
/// </summary>
public class DownloadInfo<TE, T>
    where TE : ApplicationError
    where T : DownloadItem
{
    private DownloadInfo(Guid localId, DownloadState state, Option<T> source, Option<TE> error)
    {
        LocalId = localId;
        State = state;
        Source = source;
        Error = error;
    }

    public static DownloadInfo<TE, T> AddedToQueue(Guid localId) =>
        new(localId, DownloadState.AddedToQueue, Option.None<T>(), Option.None<TE>());

    public static DownloadInfo<TE, T> Downloading(T source) =>
        new(source.LocalId, DownloadState.Downloading, source.Some(), Option.None<TE>());

    public static DownloadInfo<TE, T> Finished(Guid localId, Option<T> source) =>
        new(localId, DownloadState.Finished, source, Option.None<TE>());

    public static DownloadInfo<TE, T> Failed(Guid localId, Option<T> source, TE error) =>
        new(localId, DownloadState.DownloadError, source, error.Some());

    public static DownloadInfo<TE, T> Cancelled(Guid localId, Option<T> source) =>
        new(localId, DownloadState.DownloadCancel, source, Option.None<TE>());

    public Guid LocalId { get; }

    public DownloadState State { get; }

    public Option<T> Source { get; }

    public Option<TE> Error { get; }

    public bool HasError => Error.HasValue;

    public override string ToString() => $"{LocalId} {State} {Error}";
}

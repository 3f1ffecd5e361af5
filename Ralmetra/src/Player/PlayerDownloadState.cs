using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Player;

/// <summary>
/// What the player shows of the current file's download: whether it runs and its error, if any.
/// A value: each change gives a new state, equal to another with the same values.
/// </summary>
public sealed record PlayerDownloadState(bool IsDownloading, Option<AudioDownloadError> Error)
{
    public static PlayerDownloadState Default { get; } =
        new PlayerDownloadState(false, Option.None<AudioDownloadError>());

    public PlayerDownloadState WithDownloading(bool isDownloading) => this with { IsDownloading = isDownloading };

    public PlayerDownloadState WithAudioDownloadError(Option<AudioDownloadError> error) => this with { Error = error };
}

namespace Ralmetra.Player;

/// <summary>
/// What the player screen shows around the play button: loading, the download state, and the
/// play/pause toggle, shown only while nothing loads or downloads. A value like PlayerDownloadState.
/// </summary>
public sealed record PlayerViewState(bool IsLoading, PlayerDownloadState DownloadState)
{
    public static PlayerViewState Default { get; } = new PlayerViewState(false, PlayerDownloadState.Default);

    public bool IsToggleVisible => !IsLoading && !DownloadState.IsDownloading;

    public PlayerViewState WithLoading(bool isLoading) => this with { IsLoading = isLoading };

    public PlayerViewState WithDownloadState(PlayerDownloadState downloadState) => this with { DownloadState = downloadState };

    /// <summary>Mixed, so that no two of the loading/downloading combinations share a hash.</summary>
    public override int GetHashCode() => HashCode.Combine(IsLoading, DownloadState);
}

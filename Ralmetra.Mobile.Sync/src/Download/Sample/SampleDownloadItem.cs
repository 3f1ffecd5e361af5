using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Sync.Download.Sample;

/// <summary>
/// Download of one sample file. Items compare by LocalId alone, so an item made from the id only
/// finds the queued one.
/// </summary>
public class SampleDownloadItem : DownloadItem
{
    private readonly string _remoteUrl;

    public SampleDownloadItem(Guid localId) : base(localId)
    {
    }

    public SampleDownloadItem(ISample sample, string destinationFileName, string remoteUrl) : base(sample.LocalId)
    {
        DestinationFileName = destinationFileName;
        _remoteUrl = remoteUrl;
    }

    private SampleDownloadItem(SampleDownloadItem other) : base(other.LocalId)
    {
        DestinationFileName = other.DestinationFileName;
        _remoteUrl = other._remoteUrl;
        RetryCount = other.RetryCount;
    }

    public override Uri SourceUri => new Uri(_remoteUrl);

    public override string DestinationFileName { get; }

    /// <summary>
    /// CanRetry holds at 2, 1 and 0, so the third OnError call ends retries.
    /// </summary>
    public int RetryCount { get; private set; } = 2;

    public bool CanRetry => RetryCount >= 0;

    public void OnError() => RetryCount -= 1;

    public override object Clone() => new SampleDownloadItem(this);

    public override bool Equals(object obj) => obj is SampleDownloadItem other && other.GetType() == GetType() && LocalId == other.LocalId;

    public override int GetHashCode() => LocalId.GetHashCode();

    public override string ToString() => $"{nameof(LocalId)}: {LocalId}, {nameof(DestinationFileName)}: {DestinationFileName}";
}

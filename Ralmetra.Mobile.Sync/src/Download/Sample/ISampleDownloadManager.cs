using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync.Download.Sample;

/// <summary>
/// The download manager of sample files; its events come through IReactiveDownloadManager.
/// </summary>
public interface ISampleDownloadManager : IDownloadManager<SampleDownloadItem>
{
}

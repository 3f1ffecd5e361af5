/*
 * Download service for samples, with request, cancel and stop; download events and queue state
 * come from IReactiveDownloadService.
 */
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Sync.Errors;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Sync.Download.Sample;

public interface ISampleDownloadService : IReactiveDownloadService<SampleDownloadError, SampleDownloadItem>
{
    void RequestDownload(ISample sample);

    void CancelDownload(ISample publication);

    Task StopDownload();
}

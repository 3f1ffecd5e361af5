/*
 * Opens a sample, first requesting its download when it isn't downloaded yet and isn't already in
 * the download queue.
 */
using System;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Events;
using Ralmetra.Events.MainView;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Sync.Download.Sample;
using Ralmetra.Navigation;

namespace Ralmetra.Handlers
{
    public class SampleOpenHandler : ISampleOpenHandler
    {
        private readonly ILogService _logService;
        private readonly IOpenWorkflow _openWorkflow;
        private readonly ISampleDownloadService _sampleDownloadService;

        public SampleOpenHandler(ILogService logService, IOpenWorkflow openWorkflow,
            ISampleDownloadService sampleDownloadService)
        {
            _logService = logService;
            _openWorkflow = openWorkflow;
            _sampleDownloadService = sampleDownloadService;
        }

        public void DownloadAndOpen(ISample sample)
        {
            _logService.Debug(this, nameof(DownloadAndOpen));
            // Checking the queue by LocalId keeps repeated taps from requesting the same sample
            // twice.
            if (!sample.IsDownloaded && !_sampleDownloadService.DownloadQueue.Contains(sample.LocalId))
                _sampleDownloadService.RequestDownload(sample);

            // Opening is attempted every time, whether or not a download was just requested.
            _openWorkflow.TryOpen(sample);
        }
    }
}

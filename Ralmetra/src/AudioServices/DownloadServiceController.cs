/*
 * Starts and stops FileDownloadManagerService through the context passed in, logging each call at
 * debug level. Both methods build the same explicit intent, so a stop targets the service that a
 * start launched.
 */
using Android.Content;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Services;

namespace Ralmetra.AudioServices
{
    public class DownloadServiceController : IDownloadServiceController
    {
        private readonly Context _context;
        private readonly ILogService _logService;

        public DownloadServiceController(Context context, ILogService logService)
        {
            _context = context;
            _logService = logService;
        }

        #region Accessors

        /// <summary>
        /// Uses the runtime type name, so a subclass logs under its own name.
        /// </summary>
        private string Tag => GetType().Name;

        #endregion

        #region Public methods

        public void StartDownloadService()
        {
            _logService.Debug(Tag, $@"{nameof(StartDownloadService)}");
            var intent = new Intent(_context, typeof (FileDownloadManagerService));
            _context.StartService(intent);
        }

        public void StopDownloadService()
        {
            _logService.Debug(Tag, $@"{nameof(StopDownloadService)}");
            var intent = new Intent(_context, typeof (FileDownloadManagerService));
            _context.StopService(intent);
        }

        #endregion
    }
}

using System;

namespace Ralmetra.Mobile.Db.Samples
{
    public interface ISampleNotificationService
    {
        /// <summary>
        /// Local ids of samples whose download is to stop.
        /// </summary>
        IObservable<Guid> StopDownloadRequestStream { get; }
    }
}

using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Db.Samples
{
    /// <summary>
    /// One instance: requests raised through the controller reach the subscribers of the service.
    /// </summary>
    public class SampleNotificationService : ISampleNotificationService, ISampleNotificationController
    {
        static readonly Lazy<SampleNotificationService> Lazy = new Lazy<SampleNotificationService>(() => new SampleNotificationService());

        public static SampleNotificationService Instance => Lazy.Value;

        readonly ISubject<Guid> _stopDownloadStream = new Subject<Guid>();

        SampleNotificationService()
        {
        }

        public IObservable<Guid> StopDownloadRequestStream => _stopDownloadStream.AsObservable();

        public void StopDownloadRequest(Guid sampleId) => _stopDownloadStream.OnNext(sampleId);
    }
}

using System;

namespace Ralmetra.Mobile.Db.Samples
{
    public interface ISampleNotificationController
    {
        void StopDownloadRequest(Guid sampleId);
    }
}

/*
 * States of a content download: new, enqueued, downloading, cancelled, succeeded, failed.
 */
namespace Ralmetra.Reader.Sync.Content
{
    public enum ContentDownloadState
    {
        NEW,
        ENQUEUED,
        CANCELLED,
        DOWNLOADING,
        SUCCEED,
        FAILED,
    }
}

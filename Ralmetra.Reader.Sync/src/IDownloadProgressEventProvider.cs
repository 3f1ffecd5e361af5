/*
 * Events a downloader raises as documents and their files download: start, per-file progress with
 * an int value, completion, failure with the exception, and cancellation. File failure and file
 * cancellation events also carry an int value.
 */
using System;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync
{
    public interface IDownloadProgressEventProvider
    {
        event Action<DocumentDownloadEventArgs> OnDocumentDownloadStarted;
        event Action<FileDownloadEventArgs> OnFileDownloadStarted;

        event Action<FileDownloadEventArgs, int> OnFileDownloadProgress;
        event Action<FileDownloadEventArgs> OnFileDownloaded;

        event Action<FileDownloadEventArgs, Exception, int> OnFileDownloadFailed;
        event Action<FileDownloadEventArgs, int> OnFileDownloadCancelled;

        event Action<DocumentDownloadEventArgs, Exception> OnDocumentDownloadFailed;
        event Action<DocumentDownloadEventArgs> OnDocumentDownloadCancelled;
        event Action<DocumentDownloadEventArgs> OnDocumentDownloaded;
    }
}

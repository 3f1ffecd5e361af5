/*
 * Declares a book sample model whose State takes one of five values and whose callbacks report
 * queue entry and exit, completion and errors. The last error is kept as an optional
 * SampleDownloadError.
 */
using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Viewer.Sample
{
    public enum SampleModelState
    {
        NotDownloaded,
        InDownloadQueue,

        NotFinishedDownload,

        Error,
        Downloaded
    }

    public interface ISampleModel
    {
        /// <summary>
        /// Qualified with global:: to reach the Samples models namespace from inside
        /// Ralmetra.Viewer.Sample.
        /// </summary>
        global::Ralmetra.Mobile.Db.Samples.Models.ISample Sample { get; }
        SampleModelState State { get; }
        bool ShowStateInfo { get; }

        bool HasError { get; }

        bool IsInDownloadQueue();
        void OnAddedToDownloadQueue();
        void OnRemovedFromDownloadQueue();
        void OnDownloadFinished();
        void OnDownloadError(SampleDownloadError downloadError);
        Option<SampleDownloadError> Error { get; }
        bool ShowDownloadProgress { get; }
    }
}

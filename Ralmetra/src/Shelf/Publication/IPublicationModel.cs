/*
 * Declares a shelf publication tile that joins cover and download status with the download-queue
 * callbacks, selection, and an optional download error. Failures come in through OnDownloadError
 * and are cleared with OnErrorHandled. UpdateState takes an optional current model to reconcile
 * with.
 */
using System.ComponentModel;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Errors;
using System;
using System.Collections.Generic;
using Optional;

namespace Ralmetra.Shelf.Publication
{
    public interface IPublicationModel: IPublicationCoverModel, INotifyPropertyChanged, IDownloadableModelActions
    {
        IPublication Publication { get; }
        bool IsInDownloadQueue();
        void OnDownloadError(PublicationDownloadError downloadError);
        Option<PublicationDownloadError> Error { get; }
        void OnErrorHandled();
        string Author { get; }
        string Title { get; }
        bool IsSelected { get; }
        void ToggleSelection();
        void UpdateState(Option<IPublicationModel> currentModel);
        void OnCoverDownloaded();
        /// <summary>
        /// Overload of the queue-removal callback that also receives the set of ids being removed
        /// at the moment.
        /// </summary>
        void OnRemovedFromDownloadQueue(ISet<Guid> currentlyRemoving);
    }
}

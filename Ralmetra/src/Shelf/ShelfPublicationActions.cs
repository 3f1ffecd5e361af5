using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication;
using Prism.Navigation;
using Realms;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// What a tap on a shelf row and its options button do, in every shelf list: open the title (or
    /// download it) under the current subscription, or show its options; and how the rows follow
    /// the downloads of their titles.
    /// </summary>
    internal static class ShelfPublicationActions
    {
        public static IDisposable Open(IContainer container, Realm realm, IPublicationModel model)
        {
            var unlimitedInfo = container.Resolve<IRealmFactory>().GetRealmRepository<IUnlimitedInfoRepository>(realm).GetCurrent();
            return container.Resolve<IPublicationOpenHandler>().OpenOrDownload(model, unlimitedInfo)
                .Subscribe(_ => { }, error => model.LogError(nameof(Open), error));
        }

        public static IDisposable ShowOptions(IContainer container, IPublicationModel model)
        {
            return container.Resolve<IAppNavigationService>()
                .NavigateTo(Constants.Views.PublicationOptionsView, new NavigationParameters { { "PublicationId", model.Publication.LocalId }, { "FromView", Constants.Views.BookshelfView } })
                .Subscribe(result => result.MatchNone(error => model.LogError(nameof(ShowOptions), error)));
        }

        /// <summary>
        /// On the UI thread, a title's queued, finished, cancelled or failed download is told to its
        /// rows (an error before the state); a cancelled one whose files are being removed is shown
        /// as not downloaded.
        /// </summary>
        public static IDisposable FollowDownloads(IContainer container, IEnumerable<IPublicationModel> rows)
        {
            var removeFileWorkflow = container.Resolve<IRemoveFileWorkflow>();
            return container.Resolve<IPublicationDownloadService>().DownloadEventStream
                .Where(info => info.State != DownloadState.Downloading)
                .ObserveOnUI()
                .Subscribe(info => rows.Where(model => model.Publication.LocalId == info.LocalId).ToList().ForEach(model =>
                    info.Error.Match(model.OnDownloadError, () =>
                    {
                        switch (info.State)
                        {
                            case DownloadState.AddedToQueue:
                                model.OnAddedToDownloadQueue();
                                break;
                            case DownloadState.Finished:
                                model.OnDownloadFinished();
                                break;
                            case DownloadState.DownloadCancel:
                                model.OnRemovedFromDownloadQueue(removeFileWorkflow.CurrentlyRemoving);
                                break;
                        }
                    })));
        }
    }
}

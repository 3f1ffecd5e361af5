using System;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// A tap on a title on the shelf or the dashboard: a download error left on the row is shown
    /// first; a title whose licence has expired is not opened; otherwise the open workflow opens it,
    /// and a title with nothing on the device is queued for download (once, when the subscription and
    /// the network allow it). An audiobook opens in the player even with nothing on the device: its
    /// chapters download from there. Emits true when the title was opened (or the workflow answered with its
    /// own error), false otherwise.
    /// </summary>
    public class PublicationOpenHandler : IPublicationOpenHandler
    {
        private readonly IContainer _container;

        public PublicationOpenHandler(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IObservable<bool> OpenOrDownload(IPublicationModel model, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent = false) =>
            Observable.Defer(() => model.Error.Match(
                error => ShowError(StringResources.BookDownloadErrorTitle, error.ErrorMessage()).Do(_ => model.OnErrorHandled()),
                () => Open(model, unlimitedInfo, openNotDownloadedContent)));

        private IObservable<bool> Open(IPublicationModel model, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent)
        {
            var publication = model.Publication;
            var licenseState = publication.CheckLicenseState();
            if (licenseState == PublicationLicenseState.Expired)
            {
                return ShowError(StringResources.UnableToOpen, StringResources.BookLicenseExpiredOpeningIsImpossible);
            }

            var isAudiobook = publication.IsAudio && !publication.IsSynchrobook;
            return _container.Resolve<IOpenWorkflow>().TryOpen(publication, unlimitedInfo, openNotDownloadedContent || isAudiobook)
                ? Observable.Return(true)
                : Download(model, publication, licenseState);
        }

        private IObservable<bool> Download(IPublicationModel model, IPublication publication, PublicationLicenseState licenseState)
        {
            var downloadService = _container.Resolve<IPublicationDownloadService>();
            if (model.IsInDownloadQueue() || downloadService.DownloadQueue.Contains(publication.LocalId))
            {
                return Observable.Return(false);
            }

            if (licenseState == PublicationLicenseState.NotAvailableForDownload)
            {
                return ShowError(StringResources.BookDownloadErrorTitle, StringResources.BookLicenseExpiredDownloadImpossible);
            }

            if (publication.IsUnlimited)
            {
                var (blockDownload, errorMessage) = downloadService.CanDownloadUnlimited(publication.IsLibraryUnlimited);
                if (blockDownload)
                {
                    return ShowError(StringResources.BookDownloadErrorTitle, errorMessage.ValueOr(StringResources.err_unlimited_access));
                }
            }

            var permissionHandler = _container.Resolve<INetworkDownloadPermissionHandler>();
            switch (permissionHandler.CheckNetworkPermission(publication.LocalId))
            {
                case NetworkPermissionState.NoNetwork:
                    return ShowError(StringResources.BookDownloadErrorTitle, StringResources.BookDownloadNoNetwork);
                case NetworkPermissionState.RestrictedToWifi:
                    return permissionHandler.AskForPermissionToDownloadOnCurrentNetwork(publication.LocalId, publication.Title)
                        .Where(state => state == NetworkPermissionState.Allowed)
                        .Select(_ => RequestDownload(model, publication, downloadService));
                default:
                    return Observable.Return(RequestDownload(model, publication, downloadService));
            }
        }

        private static bool RequestDownload(IPublicationModel model, IPublication publication, IPublicationDownloadService downloadService)
        {
            model.OnAddedToDownloadQueue();
            downloadService.RequestDownload(publication);
            return false;
        }

        private IObservable<bool> ShowError(string title, string message) =>
            _container.Resolve<IRalmetraDialogService>()
                .ShowMessage(MessageDialogModel.Error(title, message, StringResources.Ok))
                .Select(_ => false);
    }
}

/*
 * Registers the shared mobile services in the IoC container by mapping each interface to its
 * implementation. Most are registered with RegisterAsSingleton and the rest with RegisterType. The
 * audio position service is built here and registered as a constant.
 */
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Shared;
using Ralmetra.Mobile.Shared.Settings;
using Daltevan.DownloadManager;
using Ralmetra.Core.AudioPlayer.Services;

namespace Ralmetra.AudioServices
{
    public static class MobileSharedModule
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterAsSingleton<IDocsWrapper, DocsWrapper>();
            container.RegisterAsSingleton<IDocumentCache, DocumentCacheWrapper>();
            container.RegisterType<IReadRegionsWrapper, ReadRegionsWrapper>();
            container.RegisterType<ITimeStatsService, TimeStatsService>();
            container.RegisterType<IAudioConfigWrapper, Mobile.Shared.AudioConfigWrapper>();
            container.RegisterAsSingleton<IVersionInfoRepository, Mobile.Shared.VersionInfoRepository>();
            container.RegisterAsSingleton<IPlayerViewModel, Mobile.Shared.RalmetraPlayerViewModel>();
            container.RegisterType<IAudioDecoderService, Mobile.Shared.AudioDecoderService>();
            container.RegisterType<IDownloadStreamReceiver<AudioFileDownloadItem>, Mobile.Shared.AudioFileStreamReceiver>();
            container.RegisterAsSingleton<IAudioWebClient, Mobile.Shared.AudioWebClient>();
            container.RegisterType<IItemDetailsWebClient, Mobile.Shared.ItemDetailsWebClient>();
            container.RegisterAsSingleton<IGuiConfigWrapper, Mobile.Shared.GuiConfigWrapper>();
            container.RegisterAsSingleton<IConfigWrapper, Mobile.Shared.ConfigWrapper>();
            container.RegisterAsSingleton<IIssueWrapper, Mobile.Shared.IssueWrapper>();
            container.RegisterAsSingleton<IBookShelfRepository, Mobile.Shared.BookShelfRepository>();
            container.RegisterAsSingleton<ISampleInfoRepository, Mobile.Shared.SampleInfoRepository>();
            container.RegisterAsSingleton<ILazyDownloadWorkflowWrapper, Mobile.Shared.LazyDownloadWorkflowWrapper>();
            container.RegisterAsSingleton<IActivationService, Mobile.Shared.ActivationService>();
            container.RegisterType<IDeviceRestoreClient, Mobile.Shared.DeviceRestoreClient>();
            container.RegisterType<IPublicationRestoreService, Mobile.Shared.PublicationRestoreService>();
            container.RegisterAsSingleton<IAccountService, Mobile.Shared.AccountService>();
            container.RegisterAsSingleton<ICountrySettingsService, CountrySettingsService>();

            // One AudioPositionChangedService object is registered under two interfaces, so
            // resolving either interface returns this same instance.
            var audioPositionChangedService = new Mobile.Shared.Playback.AudioPositionChangedService();
            container.RegisterConstant<IAudioPositionChangedService>(audioPositionChangedService);
            container.RegisterConstant(audioPositionChangedService as IAudioPositionChangedNotificationController);
        }
    }
}

/*
 * Registers the audio player module's services with the IoC container. Most services are
 * registered as singletons, a few models with RegisterType, and some pre-built objects as
 * constants. Where one object implements two interfaces (the region service and both file
 * notification services), it is built once here and registered under each interface, so both
 * resolve to the same instance and share its state. The generic content-removal workflow contract
 * is bound to the audio-aware subclass.
 */
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.AudioUpdate;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.Reporting;
using Ralmetra.Mobile.AudioPlayer.SleepMode;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Workflow;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer
{
    public static class AudioModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterAsSingleton<IScheduleProvider, ScheduleProvider>();

            container.RegisterAsSingleton<IAudioPlayerService, WordCountingAudioPlayerService>();
            container.RegisterAsSingleton<IFragmentAudioPlayerService, FragmentAudioPlayerService>();

            container.RegisterAsSingleton<IAudiobookSleepModeService, AudiobookSleepModeService>();

            // Built by hand and registered as a constant under both the service and the controller
            // interface, so either interface resolves to this one object.
            var audioRegionService = new AudioRegionService();
            container.RegisterConstant<IAudioRegionService>(audioRegionService);
            container.RegisterConstant<IAudioRegionController>(audioRegionService);

            container.RegisterAsSingleton<ISqliteRepository, SqliteRepository>();
            container.RegisterAsSingleton<IAudioTimeService, AudioTimeService>();

            container.RegisterAsSingleton<IAudioTocRepository, AudioTocRepository>();
            container.RegisterType<IAudioTocItemModel, AudioTocItemModel>();

            // The audio notification service must exist first because FileNotificationService
            // takes it in its constructor. That same instance is then registered under its own two
            // interfaces below, so the wrapper and direct consumers share one object.
            var audioFileNotificationService = new AudioFileNotificationService();
            var fileNotificationService = new FileNotificationService(audioFileNotificationService);
            container.RegisterConstant<IFileNotificationService>(fileNotificationService);
            container.RegisterConstant<IFileNotificationController>(fileNotificationService);

            container.RegisterConstant<IAudioFileNotificationController>(audioFileNotificationService);
            container.RegisterConstant<IAudioFileNotificationService>(audioFileNotificationService);

            container.RegisterType<IAudioListModel, AudioListModel>();
            container.RegisterAsSingleton<IAudioTableOfContentViewModel, AudioTableOfContentViewModel>();

            container.RegisterAsSingleton<IAudioFileDownloadService, AudioFileDownloadService>();

            container.RegisterAsSingleton<IAudioContentRepository, AudioContentRepository>();

            container.RegisterType<IAudioContentInfo, AudioContentInfo>();

            container.RegisterType<IAudioUpdateTabViewModel, AudioUpdateTabViewModel>();

            container.RegisterAsSingleton<IBookPositionService, BookPositionService>();

            // Any removal resolved through IRemoveContentWorkflow runs the audio teardown and
            // content deletion in PublicationRemoveContentWorkflow before the base removal.
            container.RegisterAsSingleton<IRemoveContentWorkflow, Workflow.PublicationRemoveContentWorkflow>();
        }
    }
}

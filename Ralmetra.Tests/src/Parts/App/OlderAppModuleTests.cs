using System.Reactive.Linq;
using Android.App;
using Ralmetra.AudioServices;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.AudioPlayer;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Reader.Sync;
using Ralmetra.Tests.Parts.Engine;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The older app's module on a fresh container: what its screens resolve comes through it, the
/// services registered under two names are one object, and its playback keeps and sends the
/// audiobook's position when paused; its sync tells the screens each change of subscription access.
/// </summary>
public class OlderAppModuleTests
{
    [Test]
    public async Task ConfigureContainer_TheOlderScreensServicesResolve_PlaybackPausedKeepsAndSendsThePosition()
    {
        var context = Application.Context ?? new Application();
        var container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(container);
        var file = Mock.Of<IAudioFileModel>(f => f.Number == 2 && f.CurrentPosition == 75);
        container.RegisterConstant(Mock.Of<IAudioPlayerService>(p => p.CurrentAudioList == Mock.Of<IAudioListModel>(l => l.CurrentAudioFile == file)));
        container.RegisterConstant(Mock.Of<ILogService>());
        container.RegisterConstant<IScheduleProvider>(ImmediateScheduleProvider.Instance);
        var versions = new Mock<IVersionInfoRepository>();
        container.RegisterConstant(versions.Object);
        var positions = new Mock<IBookPositionService>();
        container.RegisterConstant(positions.Object);

        RalmetraModule.ConfigureContainer(container);

        var rated = new List<long>();
        using var subscription = container.Resolve<IBookRatingService>().BookProgressToRateAchievedStream.Subscribe(rated.Add);
        container.Resolve<IBookRatingController>().NotifyProgressToRateAchieved(12);
        Assert.That(rated, Is.EqualTo(new[] { 12L }));
        Assert.That(container.Resolve<ISynchrobookNotificationService>(), Is.SameAs(container.Resolve<ISyncManager>()));
        Assert.That(container.Resolve<IDatabasePathProvider>().GetDatabasePath(),
            Is.EqualTo(Path.Combine(context.GetDir("db", global::Android.Content.FileCreationMode.Private).AbsolutePath, "synchrobook.db")));

        var audiobook = Mock.Of<IVersionInfo>(v => v.Id == 40);
        var playback = container.Resolve<IRalmetraPlaybackService>();
        Assert.That(playback, Is.SameAs(container.Resolve<IRalmetraPlaybackService>()));
        await playback.InitializeBooksInfo(audiobook, audiobook);
        Assert.IsTrue(playback.IsInitializedWithAudio(Mock.Of<IVersionInfo>(v => v.Id == 40)));
        playback.PauseAndSync();

        Assert.That(audiobook.LastAccessPosition, Is.EqualTo(EpubPosition.encodeLastPos(2, 75)));
        Assert.IsNull(playback.EncodedDocumentPosition, "an audiobook alone maps to no ebook position");
        versions.Verify(r => r.Save(audiobook), Times.AtLeastOnce);
        positions.Verify(p => p.SendPosition(40, playback.BookPositionRequestOwnerId, true), Times.Once);
    }

    [Test]
    public void SyncManagerWrapper_SubscriptionUpdates_EachSubscriberIsToldTheAccessItHadAndHasNow()
    {
        EngineHost.Start();
        void Update(UnlimitedState state) => SyncManager.Instance.ProcessUnlimitedUpdate(new ActivationUnlimitedResponse
        {
            State = state, ServerTimestampUtc = DateTime.UtcNow, StateExpiresUtc = DateTime.UtcNow.AddDays(30)
        });
        Update(UnlimitedState.NONE);
        var changes = new List<UnlimitedAccessChangeEventArgs>();
        using var subscription = new SyncManagerWrapper().ObserveUnlimitedAccessChange().Subscribe(changes.Add);
        try
        {
            Update(UnlimitedState.ACTIVE);
            Update(UnlimitedState.EXPIRED);

            Assert.That(changes.Select(c => (c.HadAccessBefore, c.HasAccess)), Is.EqualTo(new[] { (false, true), (true, false) }));
        }
        finally
        {
            Update(UnlimitedState.NONE);
        }
    }
}

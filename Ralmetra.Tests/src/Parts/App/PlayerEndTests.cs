using Optional;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The audiobook played to its end, in PlayerTests' app (its head, audiobook and player): the
/// audio player's end of the last file reaches the app as AudioEnded.
/// </summary>
public partial class PlayerTests
{
    [Test]
    public async Task PlayerEnd_LastChapterPlaysOut_AudioEndedNamesTheEbookAndAudiobookAndTheSleepTimerStops_AndThePlayerPlaysItAgain()
    {
        var player = await OpenPlayer();
        // The app's handler of a finished countdown, as EventHandlers.Init starts it.
        using var countdownFinished = new Ralmetra.Handlers.CountdownFinishedHandler(IoCContainer.Instance);
        var ended = Option.None<(long Publication, long Audiobook)>();
        using var subscription = EventsHub.EventsStream<AudioPositionEvents.AudioEnded>()
            .Subscribe(e => ended = (e.PublicationRemoteId, e.AudiobookRemoteId).Some());
        player.NextChapterCommand.Execute(null);
        Assert.That(() => player.CurrentAudioFile.Number, Is.EqualTo(1).After(2000, 50));
        player.SeekStartedCommand.Execute(null);
        player.CurrentAudioFile.CurrentPosition = 8;
        player.SeekEndedCommand.Execute(null);
        SleepModeEvents.StartCountdownRequest.Publish(TimeSpan.FromMinutes(5));

        player.TogglePlayerStateCommand.Execute(null);

        Assert.That(() => ended, Is.EqualTo((5L, 7L).Some()).After(6000, 50));
        Assert.IsFalse(player.SleepModeState.IsSleepModeActive);
        Assert.That(() => player.IsPlaying, Is.False.After(2000, 50));

        player.TogglePlayerStateCommand.Execute(null);
        Assert.That(() => player.IsPlaying, Is.True.After(2000, 50));
        Assert.AreEqual(0, player.CurrentAudioFile.Number);
    }
}

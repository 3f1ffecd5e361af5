/*
 * Adds a fragment-based audio player on top of the shared Android playback service. It passes a
 * URL to the player when the player supports that, and it stops and clears the player after the
 * base stop. It also makes Play return at once when the player is already playing.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

using Android.Content;

using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Android.AudioPlayer.Services
{
    public class AndroidFragmentPlaybackService : AndroidPlaybackService, IFragmentPlaybackService
    {
        public AndroidFragmentPlaybackService(
            Context context,
            ILogService logService,
            IFragmentAudioPlayerService audioPlayer,
            IScheduleProvider scheduleProvider)
            : base(context, logService, audioPlayer, scheduleProvider)
        {
        }

        public void InitializeAudio(string url)
        {
            (AudioPlayer as IFragmentAudioPlayerService)?.InitializeAudio(url);
        }

        public override void StopAndClear()
        {
            Stop();

            AudioPlayer.StopAndClear();
        }

        public override IObservable<Unit> Play()
        {
            // State is a flag set, so Playing combined with other flags also counts as playing. In
            // that case the base Play is not called again, and one completed Unit is returned.
            if (!AudioPlayer.State.HasFlag(PlayerState.Playing))
            {
                return base.Play();
            }
            return Observable.Return(Unit.Default);
        }
    }
}

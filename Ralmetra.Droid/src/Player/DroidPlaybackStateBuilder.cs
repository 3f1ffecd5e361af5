/*
 * Turns the player's current audio state into the Android MediaSession playback state, or none
 * when nothing is loaded. Build prefers the current audio list and falls back to a lone audio
 * file, which is treated as a sample. Both paths offer pause while playing and play otherwise, and
 * they stamp the position together with the speed and an elapsed-realtime timestamp. The list path
 * also adds skip actions that depend on the neighbouring files, plus two custom jump actions whose
 * order depends on which skip actions exist.
 */
using Android.OS;
using Android.Support.V4.Media.Session;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Localization;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Droid.Player
{
    /// <summary>Serice responsible for building playback state for Android MediaSession</summary>
    public class DroidPlaybackStateBuilder : IPlaybackStateBuilder
    {
        /// <summary>
        /// Turns CurrentPosition into the milliseconds that SetState expects: a position of 12.5
        /// becomes 12500, and the long cast drops any fraction of a millisecond.
        /// </summary>
        private const int MsMultiplier = 1000;
        private const int JumpForwardIcon = 2131165347;
        private const int JumpBackwardIcon = 2131165346;

        /// <summary>Builds current playback state from <paramref name="playbackService"/> state</summary>
        public Option<PlaybackStateCompat> Build(IPlaybackService playbackService, int state)
        {
            if (playbackService == null) throw new System.ArgumentNullException(nameof(playbackService));
            // A loaded audio list wins; only when there is none is CurrentAudioFile tried. When
            // both are absent the result is None, so the caller gets no state at all.
            return playbackService.CurrentAudioList
                .Match(
                    list => Option.Some(BuildPlaybackStateForAudioList(state, list, playbackService.PlaybackSpeed)),
                    () =>
                    {
                        var maybeAudioFile = playbackService.CurrentAudioFile;
                        return maybeAudioFile.Map(audioFile =>
                            BuildPlaybackStateForSample(state, audioFile, playbackService.PlaybackSpeed));
                    });
        }

        private static PlaybackStateCompat BuildPlaybackStateForSample(int state, IAudioFileModel audioFile, float speed)
        {
            // Play and pause are exclusive here: playing replaces ActionPlay with ActionPause
            // instead of combining them.
            var actions = PlaybackStateCompat.ActionPlay;

            if (state == PlaybackStateCompat.StatePlaying)
            {
                actions = PlaybackStateCompat.ActionPause;
            }

            actions |= PlaybackStateCompat.ActionPlayFromSearch;

            var stateBuilder = new PlaybackStateCompat.Builder()
                .SetActions(actions)
                .SetState(state, (long)(audioFile.CurrentPosition * MsMultiplier), speed, SystemClock.ElapsedRealtime());

            return stateBuilder.Build();
        }

        private static PlaybackStateCompat BuildPlaybackStateForAudioList(int state, IAudioListModel audioList, float speed)
        {
            var actions = PlaybackStateCompat.ActionPlay;

            if (state == PlaybackStateCompat.StatePlaying)
            {
                actions = PlaybackStateCompat.ActionPause;
            }

            // Skip actions are offered only when a neighbouring file exists, so the first file
            // gets no skip-to-previous.
            if (audioList.HasNextFile())
            {
                actions |= PlaybackStateCompat.ActionSkipToNext;
            }
            if (audioList.HasPreviousFile())
            {
                actions |= PlaybackStateCompat.ActionSkipToPrevious;
            }

            actions |= PlaybackStateCompat.ActionPlayFromSearch;

            var actionJumpForward = new PlaybackStateCompat.CustomAction.Builder(
                    "action_jump_forward",
                    StringResources.JumpForward,
                    JumpForwardIcon)
                .Build();
            var actionJumpBackward = new PlaybackStateCompat.CustomAction.Builder(
                    "action_jump_backward",
                    StringResources.JumpBackward,
                    JumpBackwardIcon)
                .Build();

            // Forward is added before backward only when exactly one skip action was offered; with
            // both or neither, backward comes first.
            if (ShouldInvertCustomActionsOrder(audioList))
                return new PlaybackStateCompat.Builder()
                    .SetActions(actions)
                    .SetState(state, (long)(audioList.CurrentAudioFile.CurrentPosition * MsMultiplier), speed, SystemClock.ElapsedRealtime())
                    .AddCustomAction(actionJumpForward)
                    .AddCustomAction(actionJumpBackward)
                    .Build();
            return new PlaybackStateCompat.Builder()
                .SetActions(actions)
                .SetState(state, (long)(audioList.CurrentAudioFile.CurrentPosition * MsMultiplier), speed, SystemClock.ElapsedRealtime())
                .AddCustomAction(actionJumpBackward)
                .AddCustomAction(actionJumpForward)
                .Build();
        }

        private static bool ShouldInvertCustomActionsOrder(IAudioListModel audioList)
        {
            // Exclusive or of HasNextFile and HasPreviousFile: next=true and previous=false gives
            // true, and both true gives false.
            return !audioList.HasNextFile() && audioList.HasPreviousFile() || audioList.HasNextFile() && !audioList.HasPreviousFile();
        }
    }
}

/*
 * Builds the media-playback notification for the audio player: the list title, the current file's
 * title, a tap target that opens PlayerActivity for the current list, and transport buttons that
 * broadcast commands to AudioNotificationBroadcastReceiver. The constructor creates the five
 * broadcast PendingIntents once, and every build reuses them. Each call to BuildAudioNotification
 * reads the playback service's current list and playing state afresh, so a changed state needs a
 * new build. When a media-session token is given, the notification also gets MediaStyle, whose
 * compact view shows the play/pause button.
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Ralmetra.Activities.Audio;
using Ralmetra.Android.AudioPlayer;
using Ralmetra.Android.AudioPlayer.Receivers;
using Ralmetra.Android.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Helpers;
using Ralmetra.Mobile.AudioPlayer.Playback;

namespace Ralmetra.AudioServices
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Support.V4.Media.Session;
    using global::Android.Support.V7.App;

    public class AudioNotificationBuilder : IAudioNotificationBuilder
    {
        private readonly Context _context;
        private readonly IAndroidNavigationService _audioNavigationService;
        private readonly INotificationHelper _notificationHelper;

        /// <summary>
        /// Each command is told apart by the action string set on its intent; all five target the
        /// same receiver class.
        /// </summary>
        private readonly PendingIntent _pauseIntent;
        private readonly PendingIntent _playIntent;
        private readonly PendingIntent _nextIntent;
        private readonly PendingIntent _previousIntent;
        private readonly PendingIntent _stopIntent;

        public AudioNotificationBuilder(Context context, IAndroidNavigationService audioNavigationService, INotificationHelper notificationHelper)
        {
            this._context = context;
            this._audioNavigationService = audioNavigationService;
            this._notificationHelper = notificationHelper;

            var pauseIntent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            pauseIntent.SetAction("action_pause");
            // All five share AudioService.RequestCode, but Android treats intents with different
            // actions as distinct, so each gets its own PendingIntent. CancelCurrent replaces any
            // earlier one that has the same action.
            this._pauseIntent = PendingIntent.GetBroadcast(Application.Context, AudioService.RequestCode, pauseIntent, PendingIntentFlags.CancelCurrent);

            var playIntent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            playIntent.SetAction("action_play");
            this._playIntent = PendingIntent.GetBroadcast(Application.Context, AudioService.RequestCode, playIntent, PendingIntentFlags.CancelCurrent);

            var nextIntent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            nextIntent.SetAction("action_next");
            this._nextIntent = PendingIntent.GetBroadcast(Application.Context, AudioService.RequestCode, nextIntent, PendingIntentFlags.CancelCurrent);

            var prevIntent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            prevIntent.SetAction("action_previous");
            this._previousIntent = PendingIntent.GetBroadcast(Application.Context, AudioService.RequestCode, prevIntent, PendingIntentFlags.CancelCurrent);

            var stopIntent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            stopIntent.SetAction("action_stop");
            this._stopIntent = PendingIntent.GetBroadcast(Application.Context, AudioService.RequestCode, stopIntent, PendingIntentFlags.CancelCurrent);
        }

        public Notification BuildAudioNotification(MediaSessionCompat.Token token, Bitmap cover, IPlaybackService playbackService)
        {
			// With no current list there is nothing to show, so null is returned and no
			// notification is built.
			if (playbackService?.CurrentAudioList == null)
				return null;

            var audioList = playbackService.CurrentAudioList;

            NotificationCompat.MediaStyle mediaStyle = null;

            if (token != null)
            {
                mediaStyle = new NotificationCompat.MediaStyle();
                // Actions are added in the order Prev, Play/Pause, Next, so play/pause is at index
                // 1 when Prev exists and at index 0 otherwise. Example: on a list's first file
                // there is no Prev, so index 0 is play/pause.
                mediaStyle
                    .SetShowActionsInCompactView(audioList.HasPreviousFile() ? 1 : 0)
                    .SetMediaSession(token)
                    .SetShowCancelButton(true)
                    .SetCancelButtonIntent(_stopIntent);
            }

            var pendingIntent = _audioNavigationService.BuildAudioNavigationIntent(typeof(PlayerActivity), Application.Context, audioList.Id, -1, -1, AudioService.RequestCode);

            var bookTitle = audioList.Title;
            var fileTitle = audioList.CurrentAudioFile == null ? string.Empty : audioList.CurrentAudioFile.Title;

            // Swiping the notification away fires the same stop intent as the MediaStyle cancel
            // button. SetStyle receives null when there is no token, which leaves a plain
            // notification.
            var notificationBuilder =
                _notificationHelper.CreateGeneralNotificationBuilder()
                    .SetChannelId(_notificationHelper.PlaybackChannelId)
                    .SetContentTitle(bookTitle)
                    .SetContentText(fileTitle)
                    .SetContentIntent(pendingIntent)
                    .SetDeleteIntent(_stopIntent)
                    .SetStyle(mediaStyle);

            // A recycled Bitmap can no longer be drawn, so it is skipped rather than handed to the
            // notification.
            if (cover != null && !(cover.IsRecycled))
            {
                notificationBuilder.SetLargeIcon(cover);
            }

            if (audioList.HasPreviousFile())
            {
                notificationBuilder.AddAction(2130837758, "Prev", _previousIntent);
            }

            if (!playbackService.IsPlaying())
            {
                notificationBuilder.AddAction(2130837750, "Play", _playIntent);

                // While paused, the timestamp and chronometer are turned off so no running clock
                // is shown; these calls are made only on Lollipop and later.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    notificationBuilder.SetWhen(0L).SetShowWhen(false).SetUsesChronometer(false);
                }
            }
            else
            {
                notificationBuilder.AddAction(2130837746, "Pause", _pauseIntent);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // The chronometer counts up from the "when" time, so backdating that time by
                    // the playback position makes it show the position. CurrentPosition is scaled
                    // by 1000 to milliseconds. At 90, "when" is now minus 90,000 ms and the
                    // chronometer reads 1:30. A missing current file counts as 0.
                    notificationBuilder
                        .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis() - ((audioList.CurrentAudioFile?.CurrentPosition ?? 0) * 1000))
                        .SetShowWhen(true).SetUsesChronometer(true);
                }
            }

            if (audioList.HasNextFile())
            {
                notificationBuilder.AddAction(2130837754, "Next", _nextIntent);
            }

            return notificationBuilder.Build();
        }
    }
}

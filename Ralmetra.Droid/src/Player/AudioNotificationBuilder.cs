/*
 * Builds the media-style playback notification from the playback service's state. When the current
 * audio list, combined with the playing document id, yields a value, a three-button list
 * notification is built (jump back, play or pause, jump forward). Otherwise a one-button
 * notification for the current sample is built, and with neither the result is empty. Every
 * button, the delete intent and the cancel button are broadcast PendingIntents to
 * AudioNotificationBroadcastReceiver, which forwards them to AudioService. List actions also carry
 * the document id as a string extra.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Media.Session;
using AndroidX.Core.App;
using Java.Lang;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Droid.Notifications;
using Ralmetra.Droid.UI;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Ralmetra.Core.Utils.Client.Extensions;
using Android.Media;
using MediaStyle = AndroidX.Media.App.NotificationCompat.MediaStyle;
using DecoratedMediaCustomViewStyle = AndroidX.Media.App.NotificationCompat.DecoratedMediaCustomViewStyle;

#pragma warning disable CA2007 // Consider calling ConfigureAwait on the awaited task

namespace Ralmetra.Droid.Player
{
    public class AudioNotificationBuilder : IAudioNotificationBuilder
    {
        private const string PlayTitle = "Play";
        private const string PauseTitle = "Pause";
        private const string JumpBack = "JumpBack";
        private const string JumpForward = "JumpForward";
        /// <summary>
        /// CurrentPosition is multiplied by this, so it is treated as seconds and turned into
        /// milliseconds for the chronometer base.
        /// </summary>
        private const int MsMultiplier = 1000;

        private readonly INotificationHelper _notificationHelper;

        public AudioNotificationBuilder(IContainer container)
        {
            
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // Resolved once here. Each notification starts from the helper's general builder
            // before the playback channel and content are set on it.
            _notificationHelper = container.Resolve<INotificationHelper>();
        }

        public Option<Notification> BuildAudioNotification(MediaSessionCompat.Token token, Option<Bitmap> cover, IPlaybackService playbackService)
        {
            
            if (playbackService == null)
            {
                throw new ArgumentNullException(nameof(playbackService));
            }

            // Else runs only when the list path yields nothing, so the sample path is a fallback.
            // A null token does not stop either path; it only drops the media style.
            return playbackService.CurrentAudioList
                .Merge(playbackService.PlayingDocumentId)
                .Map(info => NotificationForAudioList(token, cover, playbackService, info))
                .Else(() =>
                    playbackService.CurrentSample
                        .Map(sample => NotificationForSample(sample, token, cover, playbackService)));
        }

        private Notification NotificationForSample(IAudioSampleModel sample, MediaSessionCompat.Token token, Option<Bitmap> cover, IPlaybackService playbackService)
        {
            // Stays null without a session token, so the sample notification is then built with no
            // media style.
            MediaStyle notificationStyle = null;
            if (token != null)
            {
                notificationStyle = new DecoratedMediaCustomViewStyle();
                // Compact-view index 0 is the single play-or-pause action added below. The cancel
                // button and the delete intent both send the stop action.
                notificationStyle
                    .SetShowActionsInCompactView(0)
                    .SetMediaSession(token)
                    .SetShowCancelButton(true)
                    .SetCancelButtonIntent(StopIntent());
            }

            var intent = DroidNativeNavigationService.BuildAudioSampleNavigationIntent(Application.Context, sample);

            // Request code 100 is also used by the list content intent. Extras are not part of
            // PendingIntent matching, so UpdateCurrent replaces the extras of a matching earlier
            // intent with this one's.
            var pending = PendingIntent.GetActivity(Application.Context, 100, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = _notificationHelper.CreateGeneralNotificationBuilder()
                .SetChannelId("ralmetra_playback")
                .SetContentTitle(sample.File.Title)
                .SetContentIntent(pending)
                .SetDeleteIntent(StopIntent())
                .SetVisibility((int) NotificationVisibility.Public)
                .SetColorized(true)
                .SetStyle(notificationStyle);

            
            // A recycled Bitmap can no longer be drawn, so it is skipped and the notification has
            // no large icon.
            cover.Where(x => !x.IsRecycled)
                .MatchSome(icon => builder.SetLargeIcon(icon));

            // When paused, the timestamp is hidden. When playing, the chronometer counts up from
            // the current position.
            if (!playbackService.IsPlaying())
            {
                builder.AddAction(Resource.Drawable.ic_play_white, PlayTitle, PlaySampleIntent())
                    .SetWhen(0)
                    .SetShowWhen(false)
                    .SetUsesChronometer(false);
            }
            else
            {
                builder.AddAction(Resource.Drawable.ic_pause, PauseTitle, PauseSampleIntent())
                    .SetWhen(JavaSystem.CurrentTimeMillis() - (long)(sample.File.CurrentPosition * MsMultiplier))
                    .SetShowWhen(true)
                    .SetUsesChronometer(true);
            }

            return builder
                .Build();
        }

        private Notification NotificationForAudioList(MediaSessionCompat.Token token, Option<Bitmap> cover, IPlaybackService playbackService, (IAudioListModel currList, Guid docId) info)
        {
            this.LogDebug(nameof(NotificationForAudioList));

            var style =
                NotificationStyleForAudioList(token);

            var builder =
                BuilderForAudioListNotification(info);


            cover.Where(x => !x.IsRecycled)
                .MatchSome(icon => builder.SetLargeIcon(icon));

            // Actions are added in a fixed order: index 0 is jump back, 1 is play or pause, and 2
            // is jump forward. The compact view below relies on exactly these indices, so
            // inserting an action earlier would shift what it shows.
            builder.AddAction(Resource.Drawable.ic_fast_rewind_black_36dp, JumpBack,
                   JumpBackwardIntent(info.docId));

            if (!playbackService.IsPlaying())
            {
                builder.AddAction(Resource.Drawable.ic_play_white, PlayTitle,
                        PlayIntent(info.docId))
                    .SetWhen(0)
                    .SetShowWhen(false)
                    .SetUsesChronometer(false);
            }
            else
            {
                builder.AddAction(Resource.Drawable.ic_pause, PauseTitle, 
                        PauseIntent(info.docId))
                    .SetWhen(JavaSystem.CurrentTimeMillis() - (long) (info.currList.CurrentAudioFile.CurrentPosition * MsMultiplier))
                    .SetShowWhen(true)
                    .SetUsesChronometer(true);
            }

            builder.AddAction(Resource.Drawable.ic_fast_forward_black_36dp, JumpForward,
                    JumpForwardIntent(info.docId));

            style.MatchSome(style =>
            {
                // Range(0, 3) gives {0, 1, 2}, so all three actions stay visible in the collapsed
                // notification.
                style.SetShowActionsInCompactView(Enumerable.Range(0, 3).ToArray());
                builder.SetStyle(style);
            });



            return builder
                .Build();
        }

        private Option<DecoratedMediaCustomViewStyle> NotificationStyleForAudioList(MediaSessionCompat.Token token)
        {
            // Returns None for a null token, so the list notification then gets no style.
            return
                token
                .SomeNotNull()
                .Map(t =>
                {
                    var notificationStyle = new DecoratedMediaCustomViewStyle();
                    notificationStyle.SetMediaSession(t)
                        .SetShowCancelButton(true)
                        .SetCancelButtonIntent(StopIntent());
                    return notificationStyle;
                });
        }

        private NotificationCompat.Builder BuilderForAudioListNotification((IAudioListModel currList, Guid docId) info)
        {
            var intent = DroidNativeNavigationService.BuildAudioNavigationIntent(Application.Context, info.docId,
                false, false, true, false);

            var pending = PendingIntent.GetActivity(Application.Context, 100, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // The list title becomes the content title and the playing file's title the content
            // text.
            var playingFileTitle = info.currList.CurrentAudioFile.Title;

            return _notificationHelper.CreateGeneralNotificationBuilder()
                .SetChannelId("ralmetra_playback")
                .SetContentTitle(info.currList.Title)
                .SetContentText(playingFileTitle)
                .SetContentIntent(pending)
                .SetDeleteIntent(StopIntent())
                .SetVisibility((int) NotificationVisibility.Public)
                .SetColorized(true);
        }

        private static PendingIntent PauseSampleIntent()
        {
            return
                ActionIntent("action_pause");
        }

        private static PendingIntent PlaySampleIntent()
        {
            return
                ActionIntent("action_play");
        }

        private static PendingIntent PauseIntent(Guid documentId)
        {
            return
                ActionIntent(documentId, "action_pause");
        }

        private static PendingIntent PlayIntent(Guid documentId)
        {
            return
                ActionIntent(documentId, "action_play");
        }

        private static PendingIntent JumpForwardIntent(Guid documentId)
        {
            return
                ActionIntent(documentId, "action_jump_forward");
        }

        private static PendingIntent JumpBackwardIntent(Guid documentId)
        {
            return
                ActionIntent(documentId, "action_jump_backward");
        }

        private static PendingIntent StopIntent()
        {
            return
                ActionIntent("action_stop");
        }

        private static PendingIntent ActionIntent(Guid documentId, string action)
        {
            return
                ActionIntent(documentId.Some(), action);
        }

        private static PendingIntent ActionIntent(string action)
        {
            return
                ActionIntent(Option.None<Guid>(), action);
        }

        private static PendingIntent ActionIntent(Option<Guid> documentId, string action)
        {
            // The explicit component target delivers the broadcast to the receiver even though it
            // is not exported.
            var intent = new Intent(Application.Context, typeof(AudioNotificationBroadcastReceiver));
            intent.SetAction(action);

            // Only the list actions set this extra. The receiver copies it to AudioService through
            // PutExtras.
            documentId.MatchSome(id =>
                intent.PutExtra("document_id", id.ToString()));

            // Every action shares request code 100, so PendingIntents differ only by action. Two
            // pause intents for different documents resolve to the same PendingIntent, and
            // UpdateCurrent leaves the latest document_id in it.
            return PendingIntent.GetBroadcast(Application.Context, 100, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }
    }
}

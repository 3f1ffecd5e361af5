/*
 * Declares how to build an Android notification from a media session token, a cover bitmap and the
 * playback service whose state it reflects.
 */
using global::Android.Graphics;
using global::Android.Support.V4.Media.Session;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Notification = global::Android.App.Notification;

namespace Ralmetra.Android.AudioPlayer
{
    public interface IAudioNotificationBuilder
    {
        Notification BuildAudioNotification(MediaSessionCompat.Token sessionToken, Bitmap cover, IPlaybackService playbackService);
    }
}

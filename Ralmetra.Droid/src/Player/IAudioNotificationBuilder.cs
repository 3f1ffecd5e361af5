/*
 * Builds the playback notification from a media session token, an optional cover bitmap and the
 * playback service, and returns none when no notification results.
 */
using Android.App;
using Android.Graphics;
using Android.Support.V4.Media.Session;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Droid.Player
{
	public interface IAudioNotificationBuilder
	{
		Option<Notification> BuildAudioNotification(MediaSessionCompat.Token sessionToken, Option<Bitmap> cover, IPlaybackService playbackService);
	}
}

/*
 * Builds a media session playback state from the playback service and a state code, or returns
 * none.
 */
using Android.Support.V4.Media.Session;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Droid.Player
{
	public interface IPlaybackStateBuilder
	{
		Option<PlaybackStateCompat> Build(IPlaybackService playbackService, int state);
	}
}

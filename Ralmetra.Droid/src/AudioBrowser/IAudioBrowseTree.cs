/*
 * Maps a parent id in the media browser to its child items, or to none when the id cannot be
 * browsed.
 */
using Android.Runtime;
using Android.Support.V4.Media;
using Optional;

namespace Ralmetra.Droid.AudioBrowser
{
	public interface IAudioBrowseTree
	{
		Option<JavaList<MediaMetadataCompat>> ViewsForParentKey(string parentId);
	}
}

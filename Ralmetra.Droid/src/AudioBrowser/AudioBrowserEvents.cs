/*
 * Reload requests, published on the events hub, that say which part of the media-browser tree to
 * refresh.
 */
namespace Ralmetra.Droid.AudioBrowser
{
	public static class AudioBrowserEvents
	{
		public enum ReloadAudioBrowserView
		{
			All,
			AllTabs,
			RecentlyPlayed,
		}
	}
}

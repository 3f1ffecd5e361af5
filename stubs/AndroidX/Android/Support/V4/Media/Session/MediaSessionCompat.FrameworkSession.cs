// Part of the Xamarin.AndroidX.Media stand-in for Android.Support.V4.Media.Session.MediaSessionCompat:
// the framework session underneath (API 21+), which keeps a callback set on it directly; and the
// callback's queue-item and seek commands (a callback that does not override them ignores them).
namespace Android.Support.V4.Media.Session
{
	public partial class MediaSessionCompat
	{
		Android.Media.Session.MediaSession _frameworkSession;

		public Java.Lang.Object MediaSession => _frameworkSession ??= new Android.Media.Session.MediaSession(null, nameof(MediaSessionCompat));

		public abstract partial class Callback
		{
			public virtual void OnSkipToQueueItem(long id) { }
			public virtual void OnSeekTo(long pos) { }
		}
	}
}

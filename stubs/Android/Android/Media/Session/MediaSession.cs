// Stand-in for Mono.Android's Android.Media.Session.MediaSession (the framework media session, API 21+):
// it keeps the callback set on it and hands it the transport commands it is given (no system media controls here).
using Android.OS;

namespace Android.Media.Session
{
	public partial class MediaSession : Java.Lang.Object
	{
		public MediaSession(Android.Content.Context context, string tag)
		{
			Tag = tag;
		}

		public string Tag { get; }

		public Callback SessionCallback { get; private set; }

		public void SetCallback(Callback callback) => SessionCallback = callback;

		public abstract partial class Callback : Java.Lang.Object
		{
			public virtual void OnPlay() { }
			public virtual void OnPause() { }
			public virtual void OnStop() { }
			public virtual void OnSkipToNext() { }
			public virtual void OnSkipToPrevious() { }
			public virtual void OnSkipToQueueItem(long id) { }
			public virtual void OnSeekTo(long pos) { }
			public virtual void OnPlayFromMediaId(string mediaId, Bundle extras) { }
			public virtual void OnPlayFromSearch(string query, Bundle extras) { }
			public virtual void OnCustomAction(string action, Bundle extras) { }
		}
	}
}

// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.MediaBrowserCompat: a browser of a
// MediaBrowserServiceCompat in this process. Connecting asks the service for its root, as Android
// does on binding, and tells the callback whether the service let it in.
using Android.Content;
using Android.OS;
using AndroidX.Media;

namespace Android.Support.V4.Media
{
	public partial class MediaBrowserCompat : Java.Lang.Object
	{
		readonly Context _context;
		readonly ConnectionCallback _callback;
		readonly Bundle _rootHints;

		public MediaBrowserCompat(Context context, ComponentName serviceComponent, ConnectionCallback callback, Bundle rootHints)
		{
			_context = context;
			_callback = callback;
			_rootHints = rootHints;
		}

		bool _connected;

		public void Connect()
		{
			var service = _context as MediaBrowserServiceCompat;
			var root = service?.OnGetRoot(service.PackageName, Android.OS.Process.MyUid(), _rootHints);
			_connected = root != null;
			if (_connected)
			{
				_callback.OnConnected();
			}
			else
			{
				_callback.OnConnectionFailed();
			}
		}

		public void Disconnect()
		{
			_connected = false;
		}

		public partial class ConnectionCallback : Java.Lang.Object
		{
			public virtual void OnConnected() { }
			public virtual void OnConnectionFailed() { }
			public virtual void OnConnectionSuspended() { }
		}

		public partial class MediaItem : Java.Lang.Object
		{
			public MediaItem(MediaDescriptionCompat description, int flags)
			{
				Description = description;
				Flags = flags;
			}

			public MediaDescriptionCompat Description { get; }
			public int Flags { get; }
		}
	}
}

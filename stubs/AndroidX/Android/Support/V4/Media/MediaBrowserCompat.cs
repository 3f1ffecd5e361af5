// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.MediaBrowserCompat: a browser of a
// MediaBrowserServiceCompat. Connecting binds to the service (the host stand-in creates it if needed),
// which lets the browser in by its package and user id or refuses it, and tells the callback; a
// connected browser holds the service's session token and gets the children of the ids it subscribes to.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidX.Media;

namespace Android.Support.V4.Media
{
	public partial class MediaBrowserCompat : Java.Lang.Object
	{
		readonly Context _context;
		readonly ComponentName _serviceComponent;
		readonly ConnectionCallback _callback;
		readonly Bundle _rootHints;
		readonly Dictionary<string, SubscriptionCallback> _subscriptions = new Dictionary<string, SubscriptionCallback>();
		ServiceConnection _connection;
		MediaBrowserServiceCompat _service;

		public MediaBrowserCompat(Context context, ComponentName serviceComponent, ConnectionCallback callback, Bundle rootHints)
		{
			_context = context;
			_serviceComponent = serviceComponent;
			_callback = callback;
			_rootHints = rootHints;
		}

		public bool IsConnected { get; private set; }

		/// <summary>The root id the service gave this browser.</summary>
		public string Root { get; internal set; }

		public Session.MediaSessionCompat.Token SessionToken { get; private set; }

		public void Connect()
		{
			var intent = new Intent(MediaBrowserServiceCompat.ServiceInterface);
			intent.SetComponent(_serviceComponent);
			_connection = new ServiceConnection(this);
			if (!_context.BindService(intent, _connection, Bind.AutoCreate))
			{
				_connection = null;
				_callback.OnConnectionFailed();
			}
		}

		public void Disconnect()
		{
			_service?.Disconnect(this);
			_service = null;
			IsConnected = false;
			SessionToken = null;
			_subscriptions.Clear();
			if (_connection != null)
			{
				_context.UnbindService(_connection);
				_connection = null;
			}
		}

		public void Subscribe(string parentId, SubscriptionCallback callback)
		{
			_subscriptions[parentId] = callback;
			_service?.Subscribe(this, parentId);
		}

		public void Unsubscribe(string parentId) => _subscriptions.Remove(parentId);

		internal bool IsSubscribed(string parentId) => _subscriptions.ContainsKey(parentId);

		void ServiceConnected(IBinder binder)
		{
			var service = (binder as MediaBrowserServiceCompat.Binder)?.Service;
			_service = service;
			var root = service?.Connect(this, _context.PackageName, _context.ApplicationInfo.Uid, _rootHints);
			if (root == null)
			{
				_service = null;
				_callback.OnConnectionFailed();
			}
		}

		/// <summary>The service let the browser in with its session's token.</summary>
		internal void Connected(Session.MediaSessionCompat.Token token)
		{
			SessionToken = token;
			IsConnected = true;
			_callback.OnConnected();
		}

		internal void ChildrenLoaded(string parentId, Java.Lang.Object children)
		{
			if (!_subscriptions.TryGetValue(parentId, out var callback))
			{
				return;
			}

			var items = (children as System.Collections.IEnumerable)?.OfType<MediaItem>().ToList();
			if (items == null)
			{
				callback.OnError(parentId);
				return;
			}

			callback.OnChildrenLoaded(parentId, items);
		}

		sealed class ServiceConnection : Java.Lang.Object, IServiceConnection
		{
			readonly MediaBrowserCompat _browser;

			public ServiceConnection(MediaBrowserCompat browser) => _browser = browser;

			public void OnServiceConnected(ComponentName name, IBinder service) => _browser.ServiceConnected(service);

			public void OnServiceDisconnected(ComponentName name)
			{
				_browser.IsConnected = false;
				_browser._callback.OnConnectionSuspended();
			}
		}

		public partial class ConnectionCallback : Java.Lang.Object
		{
			public virtual void OnConnected() { }
			public virtual void OnConnectionFailed() { }
			public virtual void OnConnectionSuspended() { }
		}

		/// <summary>Told the children of a subscribed id (an error when the service sent none).</summary>
		public abstract partial class SubscriptionCallback : Java.Lang.Object
		{
			public virtual void OnChildrenLoaded(string parentId, IList<MediaItem> children) { }
			public virtual void OnError(string parentId) { }
		}

		public partial class MediaItem : Java.Lang.Object
		{
			public const int FlagBrowsable = 1;
			public const int FlagPlayable = 2;

			public MediaItem(MediaDescriptionCompat description, int flags)
			{
				Description = description;
				Flags = flags;
			}

			public MediaDescriptionCompat Description { get; }
			public int Flags { get; }
			public string MediaId => Description?.MediaId;
			public bool IsBrowsable => (Flags & FlagBrowsable) != 0;
			public bool IsPlayable => (Flags & FlagPlayable) != 0;
		}
	}
}

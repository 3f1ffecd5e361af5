// Stand-in for Xamarin.AndroidX.Media's AndroidX.Media.MediaBrowserServiceCompat: a service that serves
// a browse tree (Android Auto and other media browsers) and holds its media session's token. A browser
// binds to it (MediaBrowserCompat), is let in by OnGetRoot with its package and user id, gets the
// session's token (once the service has set it) and the children of the ids it subscribes to, again
// whenever the service says they changed. The tree last sent is kept per parent id.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;

namespace AndroidX.Media
{
	public abstract partial class MediaBrowserServiceCompat : Android.App.Service
	{
		/// <summary>The action a media browser binds with (the service's manifest filter lists it).</summary>
		public const string ServiceInterface = "android.media.browse.MediaBrowserService";

		MediaSessionCompat.Token _sessionToken;
		readonly List<MediaBrowserCompat> _connections = new List<MediaBrowserCompat>();
		readonly List<MediaBrowserCompat> _waitingForToken = new List<MediaBrowserCompat>();

		/// <summary>Setting it lets in the browsers that connected before the service had a session.</summary>
		public MediaSessionCompat.Token SessionToken
		{
			get => _sessionToken;
			set
			{
				_sessionToken = value;
				if (value == null)
				{
					return;
				}

				foreach (var browser in _waitingForToken.ToArray())
				{
					_waitingForToken.Remove(browser);
					_connections.Add(browser);
					browser.Connected(value);
				}
			}
		}

		/// <summary>What OnLoadChildren last sent for each parent id loaded.</summary>
		public IDictionary<string, Java.Lang.Object> LoadedChildren { get; } = new Dictionary<string, Java.Lang.Object>();

		/// <summary>A media browser's bind gets the service's binder; any other bind gets none.</summary>
		public override IBinder OnBind(Intent intent) => intent?.Action == ServiceInterface ? new Binder(this) : null;

		public abstract BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints);

		public abstract void OnLoadChildren(string parentId, Result result);

		/// <summary>The subscribed browsers get the parent's children anew.</summary>
		public void NotifyChildrenChanged(string parentId)
		{
			var subscribed = _connections.Where(browser => browser.IsSubscribed(parentId)).ToList();
			var children = LoadChildren(parentId);
			foreach (var browser in subscribed)
			{
				browser.ChildrenLoaded(parentId, children);
			}
		}

		Java.Lang.Object LoadChildren(string parentId)
		{
			var result = new Result();
			OnLoadChildren(parentId, result);
			LoadedChildren[parentId] = result.Sent;
			return result.Sent;
		}

		/// <summary>A browser's connect: refused when OnGetRoot gives no root; else the browser holds the root and is let in at once when the session's token is set, else when it is.</summary>
		internal BrowserRoot Connect(MediaBrowserCompat browser, string clientPackageName, int clientUid, Bundle rootHints)
		{
			var root = OnGetRoot(clientPackageName, clientUid, rootHints);
			if (root == null)
			{
				return null;
			}

			browser.Root = root.RootId;
			if (SessionToken == null)
			{
				_waitingForToken.Add(browser);
			}
			else
			{
				_connections.Add(browser);
				browser.Connected(SessionToken);
			}

			return root;
		}

		internal void Disconnect(MediaBrowserCompat browser)
		{
			_connections.Remove(browser);
			_waitingForToken.Remove(browser);
		}

		internal void Subscribe(MediaBrowserCompat browser, string parentId)
		{
			if (_connections.Contains(browser))
			{
				browser.ChildrenLoaded(parentId, LoadChildren(parentId));
			}
		}

		/// <summary>What a bound browser holds of the service.</summary>
		internal sealed class Binder : Java.Lang.Object, IBinder
		{
			internal Binder(MediaBrowserServiceCompat service)
			{
				Service = service;
			}

			internal MediaBrowserServiceCompat Service { get; }
		}

		public partial class BrowserRoot : Java.Lang.Object
		{
			public BrowserRoot(string rootId, Bundle extras)
			{
				RootId = rootId;
				Extras = extras;
			}

			public string RootId { get; }
			public Bundle Extras { get; }
		}

		public partial class Result : Java.Lang.Object
		{
			public Java.Lang.Object Sent { get; private set; }

			public void SendResult(Java.Lang.Object result)
			{
				Sent = result;
			}
		}
	}
}

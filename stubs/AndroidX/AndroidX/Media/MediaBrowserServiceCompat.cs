// Stand-in for Xamarin.AndroidX.Media's AndroidX.Media.MediaBrowserServiceCompat: a service that serves
// a browse tree (Android Auto and other media browsers) and holds its media session's token. The tree a
// browser would see is kept per parent id when the service says it changed; no browser connects here.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V4.Media.Session;

namespace AndroidX.Media
{
	public abstract partial class MediaBrowserServiceCompat : Android.App.Service
	{
		MediaSessionCompat.Token _sessionToken;

		/// <summary>The service whose session took media buttons last (the MediaButtonReceiver stand-in hands them here).</summary>
		internal static MediaBrowserServiceCompat Current { get; private set; }

		public MediaSessionCompat.Token SessionToken
		{
			get => _sessionToken;
			set
			{
				_sessionToken = value;
				Current = value == null ? (Current == this ? null : Current) : this;
			}
		}

		/// <summary>What OnLoadChildren last sent for each parent id the service said had changed.</summary>
		public IDictionary<string, Java.Lang.Object> LoadedChildren { get; } = new Dictionary<string, Java.Lang.Object>();

		public override IBinder OnBind(Intent intent) => null;

		public abstract BrowserRoot OnGetRoot(string clientPackageName, int clientUid, Bundle rootHints);

		public abstract void OnLoadChildren(string parentId, Result result);

		public void NotifyChildrenChanged(string parentId)
		{
			var result = new Result();
			OnLoadChildren(parentId, result);
			LoadedChildren[parentId] = result.Sent;
		}

		internal void DeliverMediaButton(Intent mediaButtonIntent)
		{
			SessionToken?.Session.DispatchMediaButton(mediaButtonIntent);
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

// Part of the Android host stand-in: Android Auto's screen in the terminal. Installed beside the app
// (AndroidRuntime.InstallAndroidAuto), its media browser connects to the app's media browser service
// (found by its manifest filter), as a car's media app does, and prints the children of the root or
// of an id that the service gives it.
using System;
using System.Collections.Generic;
using Android.Support.V4.Media;
using AndroidX.Media;

namespace AndroidHost
{
	public sealed class AndroidAuto : MediaBrowserCompat.ConnectionCallback
	{
		private readonly AndroidRuntime _runtime;
		private MediaBrowserCompat _browser;
		private string _pending;

		public AndroidAuto(AndroidRuntime runtime) => _runtime = runtime;

		/// <summary>Lists the children of the id (of the root without one); the first call connects to the app's service.</summary>
		public void List(string parentId)
		{
			if (_browser?.IsConnected == true)
			{
				Subscribe(parentId);
				return;
			}
			var service = _runtime.FindService(MediaBrowserServiceCompat.ServiceInterface);
			if (service == null)
			{
				Console.WriteLine("? the app has no media browser service");
				return;
			}
			_pending = parentId;
			_browser = new MediaBrowserCompat(_runtime.InstallAndroidAuto(), service, this, null);
			_browser.Connect();
		}

		public override void OnConnected() => Subscribe(_pending);

		public override void OnConnectionFailed()
		{
			_browser = null;
			Console.WriteLine("? the app's media browser service does not let Android Auto in");
		}

		private void Subscribe(string parentId) => _browser.Subscribe(parentId ?? _browser.Root, new Children());

		private sealed class Children : MediaBrowserCompat.SubscriptionCallback
		{
			public override void OnChildrenLoaded(string parentId, IList<MediaBrowserCompat.MediaItem> children)
			{
				Console.WriteLine($"== Android Auto: {parentId}");
				foreach (var item in children)
					Console.WriteLine($"  {item.MediaId}  {item.Description?.Title}{(item.IsBrowsable ? "  (browsable)" : string.Empty)}{(item.IsPlayable ? "  (playable)" : string.Empty)}");
			}

			public override void OnError(string parentId) => Console.WriteLine($"? Android Auto: no children of {parentId}");
		}
	}
}

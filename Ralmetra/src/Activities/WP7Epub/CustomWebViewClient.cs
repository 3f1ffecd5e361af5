/*
 * Tracks page loading for the reader WebView. IsReady drops when a page starts and rises after it
 * finishes. At that point the page's android_init function is called and PageFinished is raised.
 * The interface fields are stored for subclasses.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using Ralmetra.Core.Utils.Diag;
using Object = Java.Lang.Object;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities.WP7Epub
{
	class CustomWebViewClient : WebViewClient
	{
		protected RalmetraJSInterface _jsInterface;
		protected string _jsInterfaceName;
		protected string _jsSignature;
		protected bool _isReady;

		public event EventHandler<EventArgs> PageFinished;

		public bool IsReady {
			get {
				return _isReady;
			}
		}

		public CustomWebViewClient(RalmetraJSInterface jsInterface, string jsInterfaceName, string jsSignature = "_gbjsFix:")
		{
			_jsInterface = jsInterface;
			_jsInterfaceName = jsInterfaceName;
			_jsSignature = jsSignature;
		}

		#region Overrides of WebViewClient

		public override void OnPageStarted (WebView view, string url, Bitmap favicon)
		{
			_isReady = false;
			base.OnPageStarted (view, url, favicon);
		}

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);
			// android_init runs in the loaded page before ready is flagged and listeners are
			// notified.
			view.LoadUrl("javascript:android_init();");
			this._isReady = true;
		    PageFinished?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}

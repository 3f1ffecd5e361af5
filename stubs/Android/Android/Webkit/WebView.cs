// Stand-in for Mono.Android's Android.Webkit.WebView: there is no browser engine here; the view
// keeps the page it was told to load (its URL or its data), its history and settings, and tells its
// clients of each load as Android's does (page started, progress, page finished). Scripts are kept,
// not run.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
	public partial class WebView : AbsoluteLayout
	{
		readonly List<string> _history = new List<string>();
		readonly Dictionary<string, Java.Lang.Object> _javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
		readonly List<string> _scripts = new List<string>();
		int _historyIndex = -1;
		WebViewClient _client;
		WebChromeClient _chromeClient;

		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public WebSettings Settings { get; } = new WebSettings();

		/// <summary>Scrolls up half a page, or to the top; false when already there.</summary>
		public bool PageUp(bool top)
		{
			if (ScrollY == 0)
				return false;
			ScrollTo(ScrollX, top ? 0 : Math.Max(0, ScrollY - Height / 2));
			return true;
		}

		/// <summary>Scrolls down half a page (the page's length is not known here, so bottom goes as far).</summary>
		public bool PageDown(bool bottom)
		{
			ScrollBy(0, Height / 2);
			return true;
		}

		/// <summary>The address of the page shown (null before any load).</summary>
		public string Url { get; private set; }
		public string OriginalUrl { get; private set; }
		public string Title { get; private set; }
		public int Progress { get; private set; }

		/// <summary>The page's data when it was loaded as data (LoadData...), or the body posted with PostUrl.</summary>
		public string LoadedData { get; private set; }
		public string LoadedMimeType { get; private set; }
		public byte[] PostedData { get; private set; }

		/// <summary>The scripts the code asked the page to run, in order (no engine runs them here).</summary>
		public IReadOnlyList<string> Scripts => _scripts;

		public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _javascriptInterfaces;

		/// <summary>The page height in CSS pixels; no page is rendered here, so it is the view's own.</summary>
		public int ContentHeight => Height;

		public static bool WebContentsDebuggingEnabled { get; private set; }

		public static void SetWebContentsDebuggingEnabled(bool enabled) => WebContentsDebuggingEnabled = enabled;

		public void SetWebViewClient(WebViewClient client) => _client = client;
		public void SetWebChromeClient(WebChromeClient client) => _chromeClient = client;
		public WebViewClient WebViewClient => _client;
		public WebChromeClient WebChromeClient => _chromeClient;

		public void AddJavascriptInterface(Java.Lang.Object @object, string name) => _javascriptInterfaces[name] = @object;
		public void RemoveJavascriptInterface(string name) => _javascriptInterfaces.Remove(name);

		public virtual void LoadUrl(string url)
		{
			if (url != null && url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
			{
				_scripts.Add(Uri.UnescapeDataString(url.Substring("javascript:".Length)));
				return;
			}
			LoadedData = null;
			LoadedMimeType = null;
			PostedData = null;
			Navigate(url, true);
		}

		public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => LoadUrl(url);

		public void PostUrl(string url, byte[] postData)
		{
			LoadedData = null;
			LoadedMimeType = null;
			PostedData = postData;
			Navigate(url, true);
		}

		public void LoadData(string data, string mimeType, string encoding) =>
			LoadDataWithBaseURL(null, data, mimeType, encoding, null);

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			LoadedData = data;
			LoadedMimeType = mimeType;
			PostedData = null;
			Navigate(baseUrl ?? "about:blank", true, historyUrl ?? "about:blank");
		}

		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			_scripts.Add(script);
			resultCallback?.OnReceiveValue(null);
		}

		public void Reload()
		{
			if (Url != null)
				Navigate(Url, false);
		}

		public void StopLoading() => Progress = 100;

		public bool CanGoBack() => _historyIndex > 0;
		public bool CanGoForward() => _historyIndex >= 0 && _historyIndex < _history.Count - 1;

		public void GoBack()
		{
			if (!CanGoBack())
				return;
			_historyIndex--;
			Navigate(_history[_historyIndex], false);
		}

		public void GoForward()
		{
			if (!CanGoForward())
				return;
			_historyIndex++;
			Navigate(_history[_historyIndex], false);
		}

		/// <summary>Keeps only the current page in the history.</summary>
		public void ClearHistory()
		{
			if (_historyIndex < 0)
				return;
			var current = _history[_historyIndex];
			_history.Clear();
			_history.Add(current);
			_historyIndex = 0;
		}

		/// <summary>A link on the page is followed (a front end calls this, as a tap on a link):
		/// the client may take the navigation over, else the page loads.</summary>
		public void FollowLink(string url)
		{
			var request = new WebResourceRequest(Android.Net.Uri.Parse(url), true, false, "GET");
			if (_client != null && (_client.ShouldOverrideUrlLoading(this, request) || _client.ShouldOverrideUrlLoading(this, url)))
				return;
			LoadedData = null;
			LoadedMimeType = null;
			PostedData = null;
			Navigate(url, true);
		}

		void Navigate(string url, bool addToHistory, string historyUrl = null)
		{
			if (addToHistory)
			{
				if (_historyIndex < _history.Count - 1)
					_history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
				_history.Add(historyUrl ?? url);
				_historyIndex = _history.Count - 1;
			}
			OriginalUrl = url;
			Url = url;
			Title = url;
			Progress = 0;
			_client?.OnPageStarted(this, url, null);
			var response = _client?.ShouldInterceptRequest(this, new WebResourceRequest(Android.Net.Uri.Parse(url), true, false, PostedData != null ? "POST" : "GET"));
			if (response != null)
			{
				LoadedMimeType = response.MimeType;
				LoadedData = response.ReadAll();
			}
			Progress = 100;
			_chromeClient?.OnProgressChanged(this, 100);
			_client?.OnPageFinished(this, url);
		}

		/// <summary>The page writes a message to its console (the front end or a test calls this,
		/// as a page's script would); the chrome client hears it.</summary>
		public bool ReportConsoleMessage(string message, string sourceId, int lineNumber, ConsoleMessage.MessageLevel level) =>
			_chromeClient?.OnConsoleMessage(new ConsoleMessage(message, sourceId, lineNumber, level)) ?? false;
	}
}

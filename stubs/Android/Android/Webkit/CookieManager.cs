// Stand-in for Mono.Android's Android.Webkit.CookieManager: the web views' cookies, per URL, in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
	public partial class CookieManager : Java.Lang.Object
	{
		readonly Dictionary<string, Dictionary<string, string>> _cookies = new Dictionary<string, Dictionary<string, string>>();

		CookieManager() { }

		public static CookieManager Instance { get; } = new CookieManager();

		public bool AcceptCookie { get; set; } = true;

		static string Host(string url) => System.Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;

		/// <summary>Keeps the cookie "name=value" (attributes after ';' are dropped).</summary>
		public void SetCookie(string url, string value)
		{
			if (!AcceptCookie || string.IsNullOrEmpty(value))
				return;
			var pair = value.Split(';')[0];
			var index = pair.IndexOf('=');
			var name = index < 0 ? pair.Trim() : pair.Substring(0, index).Trim();
			var cookieValue = index < 0 ? string.Empty : pair.Substring(index + 1).Trim();
			lock (_cookies)
			{
				if (!_cookies.TryGetValue(Host(url), out var cookies))
					_cookies[Host(url)] = cookies = new Dictionary<string, string>();
				cookies[name] = cookieValue;
			}
		}

		public string GetCookie(string url)
		{
			lock (_cookies)
				return _cookies.TryGetValue(Host(url), out var cookies) && cookies.Count > 0
					? string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value))
					: null;
		}

		public bool HasCookies()
		{
			lock (_cookies)
				return _cookies.Values.Any(c => c.Count > 0);
		}

		/// <summary>
		/// Removes every cookie, then tells the callback whether any was removed: later, on the main
		/// thread, as Android's (never inside this call).
		/// </summary>
		public void RemoveAllCookies(IValueCallback callback)
		{
			bool removed;
			lock (_cookies)
			{
				removed = _cookies.Values.Any(c => c.Count > 0);
				_cookies.Clear();
			}
			if (callback == null)
				return;
			var main = Android.App.Application.MainThread;
			if (main != null)
				main.Post(_ => callback.OnReceiveValue(new Java.Lang.Boolean(removed)), null);
			else
				System.Threading.ThreadPool.QueueUserWorkItem(_ => callback.OnReceiveValue(new Java.Lang.Boolean(removed)));
		}
	}
}

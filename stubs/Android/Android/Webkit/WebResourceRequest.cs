// Stand-in for Android's request object behind IWebResourceRequest (android.webkit.WebResourceRequestImpl).
using System.Collections.Generic;

namespace Android.Webkit
{
	public partial class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
	{
		public WebResourceRequest(Android.Net.Uri url, bool isForMainFrame, bool isRedirect, string method)
		{
			Url = url;
			IsForMainFrame = isForMainFrame;
			IsRedirect = isRedirect;
			Method = method;
		}

		public Android.Net.Uri Url { get; }
		public bool IsForMainFrame { get; }
		public bool IsRedirect { get; }
		public bool HasGesture => IsForMainFrame;
		public string Method { get; }
		public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
	}
}

// Stand-in for Mono.Android's Android.Webkit.IWebResourceRequest: a request a page makes.
using System.Collections.Generic;

namespace Android.Webkit
{
	public partial interface IWebResourceRequest : Android.Runtime.IJavaObject
	{
		Android.Net.Uri Url { get; }
		bool IsForMainFrame { get; }
		bool IsRedirect { get; }
		bool HasGesture { get; }
		string Method { get; }
		IDictionary<string, string> RequestHeaders { get; }
	}
}

// Stand-in for Mono.Android's Android.Webkit.JavascriptInterfaceAttribute: marks a method of an object added with
// WebView.AddJavascriptInterface as callable from the page's script.
using System;

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}
}

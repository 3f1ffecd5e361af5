using System;
using Android.Webkit;
using Java.Interop;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// The object a HybridWebView's page reaches as HybridWebViewJavaScriptBridge: its
    /// postMessage(text) hands the text to the renderer.
    /// </summary>
    public class HybridWebViewJSInterface : Java.Lang.Object
    {
        public event EventHandler<JavaScriptMessageEventArgs> JavaScriptMessageReceived;

        [JavascriptInterface]
        [Export("postMessage")]
        public void PostMessage(string message) => JavaScriptMessageReceived?.Invoke(this, new JavaScriptMessageEventArgs(message));
    }

    /// <summary>
    /// A text a page's script posted.
    /// </summary>
    public class JavaScriptMessageEventArgs : EventArgs
    {
        public JavaScriptMessageEventArgs(string message) => Message = message;

        public string Message { get; }
    }
}

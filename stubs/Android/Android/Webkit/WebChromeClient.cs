// Stand-in for Mono.Android's Android.Webkit.WebChromeClient: the hooks for a page's progress and console.
namespace Android.Webkit
{
	public partial class WebChromeClient : Java.Lang.Object
	{
		public WebChromeClient() { }
		protected WebChromeClient(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual void OnProgressChanged(WebView view, int newProgress) { }
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
	}
}

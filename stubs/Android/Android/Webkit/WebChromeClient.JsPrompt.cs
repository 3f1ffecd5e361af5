// Stand-in for Mono.Android's Android.Webkit.WebChromeClient (continued): the hook for a page's window.prompt;
// false lets the web view show its own prompt.
namespace Android.Webkit
{
	public partial class WebChromeClient
	{
		public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
	}
}

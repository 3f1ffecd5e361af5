// Stand-in for Mono.Android's Android.Webkit.JsPromptResult: the answer a chrome client gives to a page's
// window.prompt (no engine here asks).
namespace Android.Webkit
{
	public class JsPromptResult : Java.Lang.Object
	{
	}
}

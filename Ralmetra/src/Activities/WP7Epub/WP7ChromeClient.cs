/*
 * Routes page console output into the command parser: each console message is passed on as a
 * command and marked handled. JavaScript prompts fall through to the default behaviour.
 */
using System;
using Android.Webkit;
using Ralmetra.Core.Utils.Diag;
using Object = Java.Lang.Object;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities.WP7Epub
{
	public class WP7ChromeClient : WebChromeClient
	{
		private string Tag { get { return GetType().ToString(); } }
		Ralmetra.Core.Epub.Reader.BrowserCommandParser _parser;
		Object _jsInterface;

		public WP7ChromeClient(Ralmetra.Core.Epub.Reader.BrowserCommandParser parser, Object jsInterface)
		{
			_parser = parser;
			_jsInterface = jsInterface;
		}
		public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
		{
			return false;
		}

		public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
		{
			// The line number and source are read, but only the message text reaches the parser.
			int ln = consoleMessage.LineNumber();
			string msg = consoleMessage.Message();
			string source = consoleMessage.SourceId();

			this._parser.CommandReceived(msg);

			// Returning true marks the message handled.
			return true;
		}
	}
}

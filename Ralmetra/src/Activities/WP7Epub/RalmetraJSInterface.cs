/*
 * Exposes a log method to page JavaScript under the name RalmetraJSInterface; each call hands its
 * string to the command parser as a command.
 */
using System;
using Android.Webkit;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Utils.Diag;
using Object = Java.Lang.Object;
using WebView = global::Android.Webkit.WebView;

namespace Ralmetra.Activities.WP7Epub
{
	class RalmetraJSInterface : Object
	{
		public const string Name = "RalmetraJSInterface";

		protected BrowserCommandParser _parser;

		string Tag { get { return GetType().ToString(); } }

		public RalmetraJSInterface(BrowserCommandParser parser)
		{
			_parser = parser;
		}

		/// <summary>
		/// Export generates the Java method and JavascriptInterface permits script access; both are
		/// needed for the page to call log.
		/// </summary>
		[Java.Interop.Export]
		[JavascriptInterface]
		public void log(string msg)
		{
			_parser.CommandReceived(msg);
		}

		/// <summary>
		/// Scripts see the bridge as a global object after the WebView next loads a page.
		/// </summary>
		public static RalmetraJSInterface Initialize(WebView webView, BrowserCommandParser parser)
		{
			var jsInterface = new RalmetraJSInterface(parser);
			webView.AddJavascriptInterface(jsInterface, Name);
			return jsInterface;
		}
	}
}

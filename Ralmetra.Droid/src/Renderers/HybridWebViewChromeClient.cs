using System;
using System.Text.RegularExpressions;
using Android.Webkit;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Exceptions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Logs every console message from the hybrid web view and reports uncaught script errors
    /// before passing the message on to the renderer.
    /// </summary>
    public class HybridWebViewChromeClient<THybridWebView> : WebChromeClient
        where THybridWebView : HybridWebView
    {
        private readonly HybridWebViewRenderer<THybridWebView> _renderer;

        public HybridWebViewChromeClient(HybridWebViewRenderer<THybridWebView> renderer)
        {
            _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        }

        /// <summary>
        /// Intercepts the per-page console message events
        /// The intent is to trap errors in the web page wrapper and raise them to the LogReporter.
        /// </summary>
        /// <param name="consoleMessage">Simple message with location information</param>
        /// <returns>always passes it to the control's implementation</returns>
        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            var lineNumber = consoleMessage.LineNumber();
            var message = consoleMessage.Message();
            var sourceId = consoleMessage.SourceId();
            this.LogDebug($"OnConsoleMessage consoleMessage " +
                          $".LineNumber={lineNumber} " +
                          $".Message={message} " +
                          $".SourceId={sourceId}");

            // Only messages that start with "Uncaught" and contain "Error:" are reported, for
            // example "Uncaught TypeError: x is undefined".
            if (!string.IsNullOrEmpty(message) && Regex.IsMatch(message, "^Uncaught.+Error:"))
            {
                string errorMessage = $"message={message} lineNumber={lineNumber} sourceId={sourceId}";
                // With a source, only errors from sources containing the partner host are reported
                // and others are just logged; with no source, the error is reported with the web
                // view type name.
                sourceId.SomeNotNull().Match(source =>
                    {
                        if (source.Contains("carrier-partner.example"))
                        {
                            this.LogReport(new TalvoZoScriptException($"{errorMessage}"));
                        }
                    },
                    () =>
                    {
                        this.LogReport(new Exception(typeof(THybridWebView).Name + " " + message), errorMessage);
                    });                
            }

            // The renderer gets every message, not only errors.
            _renderer.OnConsoleMessageReceived(message);

            return base.OnConsoleMessage(consoleMessage);
        }

        /// <summary>
        /// Intercepts the per-page progress events
        /// </summary>
        /// <param name="view">Supporting parameter</param>
        /// <param name="newProgress">Supporting parameter</param>
        public override void OnProgressChanged(global::Android.Webkit.WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);
        }
    }
}

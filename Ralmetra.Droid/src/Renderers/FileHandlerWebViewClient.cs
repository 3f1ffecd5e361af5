/*
 * Sends file navigations out of the web view. Both overloads read the extension from the URL and
 * leave a URL to the base client when it has no extension or its type maps to text/html. Anything
 * else starts an ACTION_VIEW intent from the renderer's context and returns true, so the web view
 * does not load it. Only the request overload calls UpdateCanGoBack first.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.Renderers
{
    public class FileHandlerWebViewClient : HybridWebViewClient<FileHandlerWebView>
    {
        public FileHandlerWebViewClient(HybridWebViewRenderer<FileHandlerWebView> renderer)
            : base(renderer)
        {
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            this.LogDebug( $"ShouldOverrideUrlLoading request .IsForMainFrame={request.IsForMainFrame} .IsRedirect={request.IsRedirect} .Method={request.Method} .Url={request.Url}");

            // Any URL with a recognizable file extension, other than a web page's (text/html), is
            // treated as a file and handed to another app instead of the web view.
            var extension = MimeTypeMap.GetFileExtensionFromUrl(request.Url.ToString());
            // For example, a link ending in report.pdf yields "pdf" and application/pdf, so an
            // intent is started. A page.html link or a path with no extension loads normally,
            // while an extension with no known type is not text/html and also starts an intent.
            if (string.IsNullOrEmpty(extension) || MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) == "text/html") 
                return base.ShouldOverrideUrlLoading(view, request);

            this.Renderer.UpdateCanGoBack();

            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, request.Url);
            this.Renderer.Context.StartActivity(intent);
            return true;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            this.LogDebug("ShouldOverrideUrlLoading url=" + url);

            var extension = MimeTypeMap.GetFileExtensionFromUrl(url);
            if (string.IsNullOrEmpty(extension) || MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension) == "text/html")
                return base.ShouldOverrideUrlLoading(view, url);

            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, Uri.Parse(url));
            this.Renderer.Context.StartActivity(intent);
            return true;
        }
    }
}

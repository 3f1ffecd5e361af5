using Android.Graphics;
using Android.Webkit;
using Ralmetra.Controls;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// The web view client of a HybridWebView's renderer: tells the element of each page's load
    /// (loading from its start to its end, navigating and navigated with its address, whether it
    /// can go back), of a page that failed to load, and of each resource a page asks for. Links
    /// load in the web view.
    /// </summary>
    public class HybridWebViewClient<THybridWebView> : WebViewClient
        where THybridWebView : HybridWebView
    {
        public HybridWebViewClient(HybridWebViewRenderer<THybridWebView> renderer)
        {
            Renderer = renderer;
        }

        protected HybridWebViewRenderer<THybridWebView> Renderer { get; }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            Renderer.UpdateIsLoading(true);
            Renderer.OnNavigating(url);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            Renderer.UpdateIsLoading(false);
            Renderer.UpdateCanGoBack();
            Renderer.OnNavigated(url);
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            if (request.IsForMainFrame)
            {
                Renderer.UpdateIsError(true);
            }
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            Renderer.OnAndroidShouldInterceptRequested(request.Url.ToString());
            return base.ShouldInterceptRequest(view, request);
        }
    }
}

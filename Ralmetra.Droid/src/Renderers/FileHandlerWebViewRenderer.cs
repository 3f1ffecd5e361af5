/*
 * Registers the renderer for FileHandlerWebView, which reuses the hybrid web view setup and then
 * installs a client that passes links to non-HTML files to other apps. It also makes the page
 * background transparent and turns off long-press handling and haptic feedback.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FileHandlerWebView), typeof(Ralmetra.Droid.Renderers.FileHandlerWebViewRenderer))]

namespace Ralmetra.Droid.Renderers
{
    public class FileHandlerWebViewRenderer : HybridWebViewRenderer<FileHandlerWebView>
    {
        public FileHandlerWebViewRenderer(Context context)
            : base(context)
        {
        }

        /// <inheritdoc />
        public override void OnInitializeNativeControl(WebView webView)
        {
            base.OnInitializeNativeControl(webView);
            // Set after the base initialization, because a WebView holds one client and this call
            // replaces any client set earlier.
            webView.SetWebViewClient(new FileHandlerWebViewClient(this));
            // Transparent, so the page shows the Forms background behind it.
            webView.SetBackgroundColor(Color.Transparent);
            webView.LongClickable = false;
            // Long presses are consumed to suppress the text-selection and context menus.
            webView.LongClick += (s, ev) => ev.Handled = true;
            webView.HapticFeedbackEnabled = false;
        }

    }
}

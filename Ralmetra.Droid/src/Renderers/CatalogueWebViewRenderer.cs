/*
 * Makes the catalogue web view ignore long presses. After the base setup, the native view is made
 * non-long-clickable, any long-click event is marked handled so the default long-press action does
 * not run, and haptic feedback is turned off.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using Ralmetra.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CatalogueWebView), typeof(Ralmetra.Droid.Renderers.CatalogueWebViewRenderer))]

namespace Ralmetra.Droid.Renderers
{
    public class CatalogueWebViewRenderer : HybridWebViewRenderer<CatalogueWebView>
    {
        public CatalogueWebViewRenderer(Context context) : base(context)
        {
        }

        public override void OnInitializeNativeControl(WebView webView)
        {
            base.OnInitializeNativeControl(webView);

            webView.LongClickable = false;

            webView.LongClick += (s, ev) =>
            {
                ev.Handled = true;
            };

            webView.HapticFeedbackEnabled = false;
        }
    }
}

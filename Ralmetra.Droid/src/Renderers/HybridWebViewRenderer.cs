/*
 * Hosts an Android WebView for a HybridWebView element and relays calls and events between the
 * two. The native view is created once, on the first element change, and OnInitializeNativeControl
 * turns on JavaScript and DOM storage and installs chrome and web clients that are given this
 * renderer. Each element change rewires the eval and go-back events, the touch handler and the
 * JavaScript bridge object, then calls Load, which asks the element's Source to load itself
 * through this renderer's LoadHtml or LoadUrl methods. Results flow back to whichever element
 * FormsControl currently holds.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Text;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Webkit;
    using global::Android.Widget;
    using AndroidX.AppCompat.View;
    using Ralmetra.Controls;
    using Ralmetra.Droid.Extensions;
    using Ralmetra.Mobile.Common.Helpers;
    using Optional;
    using Optional.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Platform.Android;
    using AbsoluteLayout = global::Android.Widget.AbsoluteLayout;
    using Color = global::Android.Graphics.Color;
    using EvalRequested = Microsoft.Maui.Controls.Internals.EvalRequested;
    using ContextThemeWrapper = AndroidX.AppCompat.View.ContextThemeWrapper;
    using View = global::Android.Views.View;
    using WebView = global::Android.Webkit.WebView;

    /// <summary>
    /// FormsControl, NativeControl and Controls are Option values, so each forwarding call below
    /// runs only while the element, the native view, or both are present.
    /// </summary>
    public abstract class HybridWebViewRenderer<THybridWebView> : NativeRenderer<THybridWebView, WebView>, IHybridWebViewDelegate
        where THybridWebView : HybridWebView
    {
        protected HybridWebViewRenderer(Context context)
            : base(context)
        {
            AutoPackage = false;
        }

        protected override WebView CreateNativeControl()
        {
            // The theme wrapper gives the WebView its styling from the PaleBlueBlueThemeAndroid
            // style instead of the plain context theme.
            return new WebView(new ContextThemeWrapper(Context, Resource.Style.PaleBlueBlueThemeAndroid));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing from the element's events stops the element from calling into this
                // renderer after it is disposed.
                FormsControl.MatchSome(
                    element =>
                    {
                        element.GoBackRequested -= HandleGoBackRequested;
                        element.EvalRequested -= HandleEvalRequested;
                    });
            }

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<THybridWebView> e)
        {
            base.OnElementChanged(e);

            // The WebView is built only when none exists, so later element changes reuse it. It is
            // configured before SetNativeControl, so its settings and clients are in place when it
            // is attached.
            NativeControl.MatchNone(() =>
            {
                var webView = CreateNativeControl();
                webView.LayoutParameters = new AbsoluteLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent, 0, 0);
                OnInitializeNativeControl(webView);
                SetNativeControl(webView);
            });

            if (e.HasOldElement())
            {
                // Detaches the old element's handlers and blanks the page so the old element is no
                // longer driven by this view. The clients stay: they report to the current element.
                e.OldElement.EvalRequested -= HandleEvalRequested;
                e.OldElement.GoBackRequested -= HandleGoBackRequested;
                Control.Touch -= HandleTouch;

                Control.RemoveJavascriptInterface("HybridWebViewJavaScriptBridge");

                Control.LoadUrl("about:blank");
            }

            if (e.HasNewElement())
            {
                e.NewElement.EvalRequested += HandleEvalRequested;
                e.NewElement.GoBackRequested += HandleGoBackRequested;

                // OnInitializeNativeControl already subscribed the new view. Removing before
                // adding leaves exactly one subscription, so HandleTouch does not run twice per
                // touch.
                Control.Touch -= HandleTouch;
                Control.Touch += HandleTouch;

                // A new bridge object is made for each element. Its messages go to whatever
                // element FormsControl holds when a message arrives, not to an element captured
                // here.
                var jsInterface = new HybridWebViewJSInterface();

                jsInterface.JavaScriptMessageReceived += (_, ev) =>
                {
                    FormsControl.MatchSome(control => control.OnJavaScriptMessageReceived(ev.Message));
                };
                Control.AddJavascriptInterface(jsInterface, "HybridWebViewJavaScriptBridge");
            }

            // Load runs after the wiring above, so any events raised while the source starts
            // loading reach the new element's handlers.
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only a change of Source reloads the page; other property changes leave the current
            // page as it is.
            if (e.PropertyName == "Source")
            {
                Load();
            }
        }

        public virtual void OnInitializeNativeControl(WebView webView)
        {
            webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);
            webView.OverScrollMode = OverScrollMode.Never;

            webView.Settings.DomStorageEnabled = true;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.AllowContentAccess = true;
            webView.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
            webView.SetLayerType(LayerType.Hardware, null);
            webView.SetBackgroundColor(Color.Transparent);

            // Web contents debugging is a process-wide static switch, turned on only when the app
            // constant allows it.
            if (AppConstants.EnableWebViewDebugging)
            {
                WebView.SetWebContentsDebuggingEnabled(true);
            }

            // Both clients receive the renderer itself so their callbacks can reach its internal
            // methods.
            webView.SetWebChromeClient(new HybridWebViewChromeClient<THybridWebView>(this));
            webView.SetWebViewClient(new HybridWebViewClient<THybridWebView>(this));

            webView.Touch += HandleTouch;
        }

        private void HandleTouch(object sender, View.TouchEventArgs e)
        {
            // Setting Handled to true consumes the touch before the WebView sees it. While
            // IsTouchEnabled is false, the page gets no taps or scrolling.
            e.Handled = !Element.IsTouchEnabled;
        }

        private void HandleEvalRequested(object sender, EvalRequested e)
        {
            var js = e.Script;
            // The script is percent-encoded and run as a javascript: URL. For example, "a = 1;" is
            // sent as "javascript:a%20%3D%201%3B".
            js = Uri.EscapeDataString(js);
            LoadUrl("javascript:" + js);
        }

        private void HandleGoBackRequested(object sender, EventArgs e)
        {
            // GoBack happens only when there is history. The go-back state is reported to the
            // element either way.
            var control = NativeControl.Where(whereControl => whereControl.CanGoBack());
            control.MatchSome(control => control.GoBack());
            UpdateCanGoBack();
        }

        private void Load()
        {
            // Each load starts by clearing the fatal-error flag. When Source is null nothing is
            // loaded, but the go-back state is still reported.
            UpdateIsError(false);

            FormsControl.Where(control => control.Source.SomeNotNull().HasValue)
                .MatchSome(control => control.Source.Load(this));

            UpdateCanGoBack();
        }

        internal void UpdateCanGoBack()
        {
            // Controls pairs the element with the native view, so the state is reported only when
            // both exist.
            Controls.MatchSome(
                controls => controls.Forms.OnCanGoBackChanged(
                    controls.Control.CanGoBack()));
        }

        internal void UpdateIsError(bool isFatalError)
        {
            // The filter raises the change only when the value really differs. For example,
            // calling with false while IsFatalError is already false does nothing. UpdateIsLoading
            // works the same way.
            FormsControl.Where(element => element.IsFatalError != isFatalError)
                .MatchSome(element => element.OnIsFatalErrorChanged(isFatalError));
        }

        internal void UpdateIsLoading(bool isLoading)
        {
            FormsControl.Where(element => element.IsLoading != isLoading)
                .MatchSome(element => element.OnIsLoadingChanged(isLoading));
        }

        public virtual void LoadHtml(string html, string baseUrl)
        {
            NativeControl.MatchSome(control =>
                control.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html, "text/html", "UTF-8", null));
        }

        public void LoadUrl(string url)
        {
            NativeControl.MatchSome(control => control.LoadUrl(url));
        }

        public void LoadUrl(string url, Dictionary<string, string> data)
        {
            // A null dictionary falls back to a plain LoadUrl. Otherwise the pairs are
            // form-encoded and posted, so {"a b": "1&2"} becomes "a+b=1%262". An empty dictionary
            // posts an empty body.
            data.SomeNotNull().Match(
                pd =>
                {
                    var postData = string.Join(
                        "&",
                        pd.Keys.Select(key =>
                            WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(data[key])));

                    var postBytes = Encoding.UTF8.GetBytes(postData);
                    NativeControl.MatchSome(control => control.PostUrl(url, postBytes));
                },
                () => LoadUrl(url));
        }

        internal void OnConsoleMessageReceived(string message)
        {
            FormsControl.MatchSome(control => control.OnConsoleMessageReceived(message));
        }

        internal AndroidShouldInterceptRequestedEventArgs OnAndroidShouldInterceptRequested(string url)
        {
            // With no element, a new args object for the URL is returned, so the caller still
            // receives a result.
            return FormsControl.Match(
                control => control.OnAndroidShouldInterceptRequested(url),
                () => new AndroidShouldInterceptRequestedEventArgs(url));
        }

        internal void OnLayoutFinished()
        {
            var formsControl = FormsControl;
            formsControl.MatchSome(control => control.OnLayoutFinished());
        }

        internal void OnNavigated(string url)
        {
            FormsControl.MatchSome(control => control.OnNavigated(url));
        }

        internal void OnNavigating(string url)
        {
            FormsControl.MatchSome(control => control.OnNavigating(url));
        }

        // this is a workaround, so that the renderer knows when webview has finished loading page!
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // This runs after every layout pass, including passes not caused by a page load, so
            // the element can be notified many times per page.
            OnLayoutFinished();
        }
    }
}

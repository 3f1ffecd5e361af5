/*
 * Base renderer that exposes the Forms element and the native control as Option values, so
 * subclasses test for presence instead of checking for null.
 */
using Optional;
using Ralmetra.Core.Utils.Client.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class NativeRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView>
        where TView : class
        where TNativeView : global::Android.Views.View
    {
        protected NativeRenderer(global::Android.Content.Context context) : base(context)
        { }

        protected Option<TView> FormsControl => Element.SomeNotNull();
        protected Option<TNativeView> NativeControl => Control.SomeNotNull();
        /// <summary>
        /// Pairs both values through the Merge extension, for code that needs the element and the
        /// control together.
        /// </summary>
        protected Option<(TView Forms, TNativeView Control)> Controls => FormsControl.Merge(NativeControl);
    }
}

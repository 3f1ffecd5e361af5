/*
 * Tells whether a MAUI element still has a live Android view. The result is true only when the
 * element's handler has a platform view that is an Android View with a non-zero native handle. Any
 * exception is reported and counts as not alive.
 */
using System;
using Android.Views;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.UI;
using Optional;
using Optional.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.UI
{
    public class DroidVisualElementHelper : IVisualElementHelper
    {
        public bool IsNativeViewAlive(Microsoft.Maui.Controls.VisualElement visualElement)
        {
            if (visualElement == null) throw new ArgumentNullException(nameof(visualElement));

            try
            {
                // A missing handler, or a platform view of another type, gives false.
                return visualElement.Handler
                    .SomeNotNull()
                    .FlatMap(handler => (handler.PlatformView as global::Android.Views.View).SomeNotNull())
                    .Map(view => view.Handle)
                    .Map(handle => handle != IntPtr.Zero)
                    .ValueOr(false);
            }
            catch (Exception e)
            {
                this.LogReport(e, "IsNativeViewAlive exception");
                return false;
            }
        }
    }
}

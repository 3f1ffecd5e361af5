/*
 * Applies the platform selectable-item background to the native view once per attachment. It reads
 * the element's background and touchable colors and passes them to DroidTouchableEffect.Attach.
 * The _attached flag stops a second attach from reapplying it. Detach only clears the flag,
 * leaving the background in place.
 */
using Android.Views;
using Ralmetra.Controls.Effects;
using Microsoft.Maui.Controls;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms.Platform.Android;
using Color = Microsoft.Maui.Graphics.Color;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class TouchablePlatformEffect : PlatformEffect
    {
        private bool _attached;
        protected override void OnAttached()
        {
            if(_attached)
                return;
            var view = Control ?? Container;

            // Both casts require the bindable values to hold MAUI Color instances.
            var backgroundColor = (Color)Element.GetValue(VisualElement.BackgroundColorProperty);
            var touchableColor = (Color)Element.GetValue(Touchable.TouchableColorProperty);

            DroidTouchableEffect.Attach(view, touchableColor.ToFormsColor(), backgroundColor.ToFormsColor());
            _attached = true;
        }

        protected override void OnDetached()
        {
            _attached = false;
        }
    }
}

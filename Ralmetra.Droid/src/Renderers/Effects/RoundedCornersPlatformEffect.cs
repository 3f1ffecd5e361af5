/*
 * Gives the native view a rounded background filled with the element's BackgroundColor, delegating
 * the drawing to DroidRoundedCornersEffect.Attach. It draws on attach and redraws whenever the
 * corner radius or the background color changes, so the drawable always reflects both current
 * values.
 */
using System.ComponentModel;
using Android.Content;
using Ralmetra.Controls.Effects;
using Microsoft.Maui.Controls;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class RoundedCornersPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            UpdateCorners();
        }

        private void UpdateCorners()
        {
            // Both values are converted to Forms types because DroidRoundedCornersEffect.Attach
            // takes a Forms Color and Thickness.
            var backgroundColor = ((Microsoft.Maui.Graphics.Color) Element.GetValue(VisualElement.BackgroundColorProperty)).ToFormsColor();
            var cornerRadius = Ralmetra.Controls.Effects.RoundedCornersEffect.GetCornerRadius(Element).ToFormsThickness();
            var view = Control ?? Container;

            DroidRoundedCornersEffect.Attach(view, backgroundColor, cornerRadius);
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            // Each redraw replaces the whole background drawable instead of editing the existing
            // one.
            if (args.PropertyName == Ralmetra.Controls.Effects.RoundedCornersEffect.CornerRadiusProperty.PropertyName)
            {
                UpdateCorners();
            }
            else if (args.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateCorners();
            }
        }
    }
}

/*
 * Draws a FlatButton as an AppCompat button with a flat, rounded ripple background and no default
 * elevation. The native button is created once on first attach, and its clicks are turned into the
 * element's command. Every visual property is pushed to it on each element change, and afterwards
 * property-change notifications re-apply only the affected property. Fonts are loaded from app
 * assets by file name, with the default typeface as a fallback.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(FlatButton), typeof(FlatButtonRenderer))]

namespace Ralmetra.Droid.Renderers
{
    public class FlatButtonRenderer : ViewRenderer<FlatButton, AppCompatButton>
    {
        /// <summary>
        /// Corner radius in dp, converted to pixels before use; at a density of 2.0 it becomes 8
        /// px.
        /// </summary>
        protected const int CornerRadius = 4;

        public FlatButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FlatButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var button = new AppCompatButton(Context);
                // Padding and elevation are zeroed so the button shows no platform inset or shadow
                // until UpdateShadow sets one.
                button.SetPadding(0, 0, 0, 0);
                button.Elevation = 0;
                // The click handler is attached only here, once per created button, so a new
                // element reuses the same subscription.
                button.Click += CompatButtonOnClick;
                SetNativeControl(button);
                // The background is applied as soon as the control exists; UpdateTint below
                // applies it again for the current element.
                UpdateBackgroundColor();
            }

            var view = Element;

            // Runs on every element change, so a reused control picks up the new element's values.
            UpdateAllCaps(view);
            UpdateTint(view);
            UpdateText(view);
            UpdateFont(view);
            UpdateShadow(view);
            UpdateFontSize(view);
            UpdateFontColor(view);
        }

        private void UpdateFont(FlatButton view)
        {
            if (Control == null || view == null)
            {
                return;
            }

            Control.Typeface = LoadTypeface(view.FontName);
        }

        private void UpdateText(FlatButton view)
        {
            if (Control == null || view == null)
            {
                return;
            }

            Control.Text = view.Text;
        }

        private void UpdateTint(FlatButton view)
        {
            if (Control == null || view == null)
            {
                return;
            }

            // The button color fills a rounded PaintDrawable, which becomes the content layer of a
            // RippleDrawable in the shared ripple color; the whole background is rebuilt on each
            // call.
            var paintDrawable = new PaintDrawable(view.BackgroundColor.ToAndroid());
            paintDrawable.SetCornerRadius((float)Context.DpToPixels(CornerRadius));
            var rippleDrawable = new RippleDrawable(ColorStateList.ValueOf(Colors.RippleColor.ToAndroid()), paintDrawable, null);
            Control.SetBackground(rippleDrawable);
            // Removing the state list animator keeps the pressed state from changing the elevation
            // that UpdateShadow sets.
            Control.StateListAnimator = null;
        }

        private void UpdateAllCaps(FlatButton view)
        {
            if (view == null)
            {
                return;
            }

            // UseAllCaps is applied when the element changes, not through the property-change
            // switch.
            Control.SetAllCaps(view.UseAllCaps);
        }

        protected override void UpdateBackgroundColor()
        {
            if (Control == null)
            {
                return;
            }

            var view = Element;

            UpdateTint(view);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            FlatButton view = Element;

            // Property names are matched as strings; ShowShadow and Elevation both recompute the
            // shadow because it depends on both.
            switch (e.PropertyName)
            {
                case "ShowShadow":
                    UpdateShadow(view);
                    break;
                case "Elevation":
                    UpdateShadow(view);
                    break;
                case "Text":
                    UpdateText(view);
                    break;
                case "FontSize":
                    UpdateFontSize(view);
                    break;
                case "FontName":
                    UpdateFont(view);
                    break;
                case "BackgroundColor":
                    UpdateTint(view);
                    break;
                case "TextColor":
                    UpdateFontColor(view);
                    break;
            }
        }

        private void UpdateFontSize(FlatButton view)
        {
            if (view == null || Control == null)
            {
                return;
            }

            // The size is set in dip, so it scales with screen density but not with the user's
            // font scale setting.
            Control.SetTextSize(ComplexUnitType.Dip, (float)view.FontSize);
        }

        private void UpdateShadow(FlatButton view)
        {
            if (view == null || Control == null)
            {
                return;
            }

            // Elevation is set on both the renderer view and the inner button; when ShowShadow is
            // false, both are reset to 0 whatever Elevation holds.
            if (view.ShowShadow)
            {
                AndroidX.Core.View.ViewCompat.SetElevation(this, (float)view.Elevation);
                AndroidX.Core.View.ViewCompat.SetElevation(Control, (float)view.Elevation);
            }
            else
            {
                AndroidX.Core.View.ViewCompat.SetElevation(this, 0);
                AndroidX.Core.View.ViewCompat.SetElevation(Control, 0);
            }
        }

        private void CompatButtonOnClick(object sender, EventArgs e)
        {
            InvokeCommand();
        }

        private void InvokeCommand()
        {
            // The command runs only when the element exists and is enabled, a command is set, and
            // CanExecute accepts the same parameter that is then passed to Execute.
            if (Element == null)
            {
                return;
            }

            if (!Element.IsEnabled)
            {
                return;
            }

            ICommand command = Element.Command;

            if (command == null)
            {
                return;
            }

            object commandParameter = Element.CommandParameter;

            if (command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }

        private Typeface LoadTypeface(string fontName)
        {
            try
            {
                // Everything after '#' is dropped, so "Name.ttf#Family" loads the asset
                // "Name.ttf"; a missing asset or a null name throws and lands in the catch.
                string fontFileName = fontName.Split('#')[0];
                return Typeface.CreateFromAsset(Context.Assets, fontFileName);
            }
            catch (Exception ex)
            {                    
                // The failure is logged and the default typeface is returned, so the button still
                // renders its text.
                this.LogWarning($"Font {fontName} not found {ex}");
                return Typeface.Default;
            }
        }

        private void UpdateFontColor(FlatButton view)
        {
            Control.SetTextColor(view.TextColor.ToAndroid());
        }
        
        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // Returns the base measurement unchanged; only the constraints are logged.
            SizeRequest result = base.GetDesiredSize(widthConstraint, heightConstraint);
            this.LogDebug($"GetDesiredSize Width={widthConstraint}, Height={heightConstraint}.");
            return result;
        }
    }
}

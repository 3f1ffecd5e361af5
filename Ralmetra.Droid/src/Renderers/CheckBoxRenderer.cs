/*
 * Shows the shared check box as a native AppCompat check box and keeps the checked state in sync
 * both ways. On element change the native box is created once, then text, state, colours, size and
 * an optional font are copied from the element; afterwards only Checked, TextColor and Color
 * changes are pushed to the native side. Native toggles flow back through CheckedChange, and each
 * direction compares before writing so the two updates do not bounce off each other.
 */
using System.ComponentModel;
using Android.Content;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class CheckBoxRenderer : NativeRenderer<CheckBox, AppCompatCheckBox>
    {
        public CheckBoxRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CheckBox> e)
        {
            base.OnElementChanged(e);

            // The native box and its CheckedChange handler are created only once; later element
            // changes reuse it and just copy the new element's values.
            if (Control == null)
            {
                var control = new AppCompatCheckBox(Context);
                control.CheckedChange += CheckBoxCheckedChange;
                SetNativeControl(control);
            }

            Control.Text = e.NewElement.Text;
            Control.Checked = e.NewElement.Checked;
            Control.SetTextColor(e.NewElement.TextColor.ToAndroid());
            Control.TextSize = (float)e.NewElement.FontSize;
            Control.ButtonTintList = global::Android.Content.Res.ColorStateList.ValueOf(e.NewElement.Color.ToAndroid());

            // An empty or missing FontName keeps the platform typeface; a name that fails to load
            // falls back to Typeface.Default in TrySetFont.
            if (!string.IsNullOrEmpty(e.NewElement.FontName))
            {
                Control.Typeface = TrySetFont(e.NewElement.FontName);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Text, FontSize and FontName are read only in OnElementChanged, so changing them
            // later has no effect on the native box.
            switch (e.PropertyName)
            {
                case nameof(Element.Checked):
                    UpdateChecked();
                    break;
                case nameof(Element.TextColor):
                    UpdateTextColor();
                    break;
                case nameof(Element.Color):
                    UpdateColor();
                    break;
            }
        }

        private void UpdateColor()
        {
            Controls.MatchSome(controls =>
            {
                var (control, checkBox) = controls;
                checkBox.ButtonTintList = global::Android.Content.Res.ColorStateList.ValueOf(control.Color.ToAndroid());
            });
        }

        private void UpdateTextColor()
        {
            // Runs only when both the element and the native box exist and the box's Java handle
            // is non-zero; a box disposed in the meantime is logged, not thrown.
            Element.SomeNotNull().Merge(Control.SomeNotNull().Filter(x => x.Handle != System.IntPtr.Zero))
                .MatchSome(controls =>
                {
                    var (controlForm, controlNativeControl) = controls;
                    try
                    {
                        Control.SetTextColor(controlForm.TextColor.ToAndroid());
                    }
                    catch (System.ObjectDisposedException e)
                    {
                        this.LogReport(e, "UpdateTextColor disposed");
                    }
                });
        }

        private void UpdateChecked()
        {
            // Writing only on a difference stops the loop: a native toggle sets Element.Checked,
            // which raises a Checked change that lands here and finds the values already equal.
            Controls.Filter(controls => controls.Item2.Checked != controls.Item1.Checked)
                .MatchSome(controls =>
                {
                    controls.Item2.Checked = controls.Item1.Checked;
                });
        }

        private void CheckBoxCheckedChange(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            FormsControl.Filter(control => control.Checked != e.IsChecked)
                .MatchSome(control => control.Checked = e.IsChecked);
        }

        private global::Android.Graphics.Typeface TrySetFont(string fontName)
        {
            try
            {
                return global::Android.Graphics.Typeface.CreateFromAsset(Context.Assets, fontName);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"Font {fontName} not found {e}");
                return global::Android.Graphics.Typeface.Default;
            }
        }
    }
}

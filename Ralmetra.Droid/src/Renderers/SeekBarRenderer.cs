/*
 * Maps the Forms SeekBar onto a CustomSpeedSeekBar. Element Maximum and Value become the native
 * Max and Progress, and precise mode, padding and progress-background tint are copied over. User
 * drags are written back to the element's Value, and the start and end of a drag run
 * SeekStartCommand and SeekEndCommand when they are set. Two flags in OnProgressChanged hold back
 * early callbacks, so the control's own start-up progress changes do not reach the element.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Ralmetra.Droid.Extensions;
using Optional;
using Optional.Collections;
using Xamarin.Forms.Platform.Android;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using Ralmetra.Controls;
using SeekBar = Ralmetra.Controls.SeekBar;


namespace Ralmetra.Droid.Renderers
{
    public class SeekBarRenderer : ViewRenderer<SeekBar, CustomSpeedSeekBar>, global::Android.Widget.SeekBar.IOnSeekBarChangeListener
    {
        /// <summary>
        /// Initial Max given when the control is first installed; it is replaced by the element's
        /// Maximum as soon as an element is attached.
        /// </summary>
        private const int SeekbarMaxValue = 1000;

        private bool _progressChangedOnce;

        private CustomSpeedSeekBar _customSpeedBar;

        private bool _valueWasSet;

        public SeekBarRenderer(Context context) : base(context) => AutoPackage = false;

        private int Value
        {
            // Reads straight from the native progress, so OnProgressChanged writes back the
            // control's current position.
            get => Control.Progress;
            set
            {
                // Marks that progress has been set from the element at least once; until then
                // OnProgressChanged ignores callbacks not made by the user.
                _valueWasSet = true;
                Control.Progress = value;
            }
        }

        /// <summary>
        /// Create custom native control from CustomSpeedSeekbar
        /// </summary>
        protected override CustomSpeedSeekBar CreateNativeControl()
        {
            _customSpeedBar = new CustomSpeedSeekBar(Context) {ProgressBackgroundTintMode = PorterDuff.Mode.SrcIn};
            return _customSpeedBar;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SeekBar> e)
        {
            base.OnElementChanged(e);

            // A native control is built on every element change, but it is installed, given Max
            // and wired as the listener only on first attach (OldElement null).
            CustomSpeedSeekBar native = CreateNativeControl();

            if (e.OldElement == null)
            {
                SetNativeControl(native);

                native.Max = SeekbarMaxValue;
                native.SetOnSeekBarChangeListener(this);
            }

            if (e.NewElement == null)
                return;

            // Max is set before Value because the native bar clamps progress to its maximum: with
            // Maximum 2000 and Value 1500, setting Value first against a Max of 1000 would leave
            // progress at 1000.
            Control.Max = Element.Maximum;

            Value = e.NewElement.Value;

            SetCustomPadding(e);

            SetPreciseMode(e.NewElement);

            UpdateProgressBackground(e.NewElement);
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            SeekBar element = Element;

            // This runs on every property change, before the switch: whenever the binding context
            // is null, the four bindings are removed.
            if (Element.BindingContext == null)
            {
                Element.RemoveBinding(SeekBar.MinimumProperty);
                Element.RemoveBinding(SeekBar.MaximumProperty);
                Element.RemoveBinding(SeekBar.ValueProperty);
                Element.RemoveBinding(SeekBar.IsPreciseProperty);
            }

            switch (e.PropertyName)
            {
                case nameof(SeekBar.Maximum):
                    Control.Max = Element.Maximum;
                    break;
                case nameof(SeekBar.Value):
                    Value = element.Value;
                    break;
                case nameof(SeekBar.IsPrecise):
                    SetPreciseMode((SeekBar)sender);
                    break;
                case nameof(SeekBar.ProgressBackgroundColor):
                    UpdateProgressBackground((SeekBar)sender);
                    break;
            }
        }

        private void SetCustomPadding(ElementChangedEventArgs<SeekBar> e)
        {
            var formsPadding = e.NewElement.Padding.ToAndroid(Context);
            // Fractional pixel values are truncated by the int casts.
            Control.SetPadding((int)formsPadding.Left, (int)formsPadding.Top, (int)formsPadding.Right, (int)formsPadding.Bottom);
        }

        private void SetPreciseMode(SeekBar seek)
        {
            bool isPrecize = seek.IsPrecise;
            Control.SetIsPrecise(isPrecize);
        }

        /// <summary>
        /// A single-colour state list applies the same tint in every state; with the SrcIn mode set
        /// in CreateNativeControl it recolours the progress background.
        /// </summary>
        void UpdateProgressBackground(SeekBar forms) => 
            Control.ProgressBackgroundTintList = ColorStateList.ValueOf(forms.ProgressBackgroundColor.ToAndroid());

        #region IOnSeekBarChangeListener

        /// <summary>
        /// Represents a callback that scrolling of the scrollThumb has started via user interaction
        /// </summary>
        /// <param name="seekBar"></param>
        public void OnStartTrackingTouch(global::Android.Widget.SeekBar seekBar)
        {
            var seek = Element;
            var seekStarted = seek.SeekStartCommand.SomeNotNull();
            // A null command is skipped; a set one is executed with a null parameter and without a
            // CanExecute check.
            seekStarted.MatchSome(command =>
            {
                command.Execute(null);
            });
        }

        /// <summary>
        /// Represents a callback that scrolling of the scrollThumb has stopped via user interaction
        /// </summary>
        /// <param name="seekBar"></param>
        public void OnStopTrackingTouch(global::Android.Widget.SeekBar seekBar)
        {
            var seek = Element;
            var seekEnded = seek.SeekEndCommand.SomeNotNull();
            // Same pattern as the start callback, for SeekEndCommand.
            seekEnded.MatchSome(command =>
            {
                command.Execute(null);
            });
        }

        /// <summary>
        /// Represents a callback that the scroll position of the scrollThumb changed
        /// </summary>
        /// <param name="seekBar"></param>
        /// <param name="progress"></param>
        /// <param name="fromUser"></param>
        public void OnProgressChanged(global::Android.Widget.SeekBar seekBar, int progress, bool fromUser)
        {
            // Until the element has set a value, only changes made by the user get through.
            if (!_valueWasSet && !fromUser)
            {
                return;
            }

            // The first change that passes the check above is consumed without updating the
            // element. If attaching with Value 300 moves the bar from 0, that callback only sets
            // this flag, and a later drag to 310 writes 310 back.
            if (!_progressChangedOnce)
            {
                _progressChangedOnce = true;
                return;
            }

            // Writes Control.Progress, read through the Value getter, into the element's
            // ValueProperty.
            Element.SetValueFromRenderer(SeekBar.ValueProperty, Value);
        }

        #endregion IOnSeekBarChangeListener
    }
}

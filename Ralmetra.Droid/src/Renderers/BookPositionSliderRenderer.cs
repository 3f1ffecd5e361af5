/*
 * Turns book-position scrubbing on the native seek bar into values on the shared slider element,
 * and reports one final position per touch gesture. Start-of-touch and progress events record the
 * current value into two optional fields and mirror it to the element. Stop-of-touch executes
 * FinalValueSetCommand with the last recorded value, provided both fields were recorded during
 * that gesture, then clears them.
 */
using Android.Content;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using SeekBar = Android.Widget.SeekBar;

namespace Ralmetra.Droid.Renderers
{
    public class BookPositionSliderRenderer : CustomSliderRenderer
    {
        private const double MsMultiplier = 1000.0;
        private Option<double> _oldValue = Option.None<double>();
        private Option<double> _newValue = Option.None<double>();

        public BookPositionSliderRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Maps native progress to the element's range by dividing by 1000; e.g. Minimum 0, Maximum
        /// 600 and Progress 250 give 0 + 600 × 0.25 = 150, and the setter turns 150 back into 250.
        /// </summary>
        private double Value
        {
            get => Element.Minimum +
                   ((Element.Maximum - Element.Minimum) * (Control.Progress / MsMultiplier));
            set =>
                Control.Progress = (int)((value - Element.Minimum) / (Element.Maximum - Element.Minimum) * MsMultiplier);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Slider> e)
        {
            base.OnElementChanged(e);

            // Handlers are attached only when there was no previous element, so a renderer that
            // moves to a new element does not subscribe a second time.
            if (e.OldElement != null)
            {
                return;
            }

            Control.StartTrackingTouch += ControlStartTrackingTouch;
            Control.StopTrackingTouch += ControlStopTrackingTouch;
            Control.ProgressChanged += ControlProgressChanged;
        }

        private void ControlProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            _newValue = Value.Some();
            Element.Value = Value;
        }

        private void ControlStartTrackingTouch(object sender, SeekBar.StartTrackingTouchEventArgs e)
        {
            _oldValue = Value.Some();
            Element.Value = Value;
        }

        private void ControlStopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs e)
        {
            Element.Value = Value;
            
            // A touch that starts and stops without any progress change leaves _newValue empty, so
            // no command runs; the reset below makes each gesture start clean.
            _oldValue.MatchSome(oldValue =>
            {
                _newValue.MatchSome(newValue =>
                {
                    ((BookPositionSlider)Element).FinalValueSetCommand?.Execute(newValue);
                });
            });
            
            _oldValue = Option.None<double>();
            _newValue = Option.None<double>();
        }
    }
}

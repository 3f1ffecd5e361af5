/*
 * A sleep-timer panel with three number pickers for hours, minutes and seconds, a back button and
 * a start-countdown button. All of them are found in the inflated layout during Init and styled
 * with a shared typeface and the current theme colours. Back button taps are pushed into an
 * observable that callers subscribe to. The start button runs an ICommand supplied later through
 * SetStartCountdownCommand, passing it the picked duration as a TimeSpan, and its enabled state is
 * recomputed whenever a picker stops scrolling. Each child view is held as an Option, so a view
 * missing from the layout is skipped rather than causing a failure.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Theme;
using Optional;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Player.Settings
{
    public class SleepModeSettingsComponent : RelativeLayout
    {
        /// <summary>
        /// Two-digit zero padding, so the picker shows 5 as "05".
        /// </summary>
        private const string NumberPickerFormat = "D2";
        /// <summary>
        /// Matches the range of TimeSpan.Hours, which SetTimeValue copies into the hours picker.
        /// </summary>
        private const int MaxHoursNumber = 23;
        private const int MaxMinutesNumber = 59;
        private const int MaxSecondsNumber = 59;

        private IDroidTypefaceManager _typefaceManager;
        private Option<TextView> _title;
        private Option<View> _separator;
        private Option<DroidImageButton> _backButton;
        private Option<NumberPicker> _hoursPicker;
        private Option<NumberPicker> _minutesPicker;
        private Option<NumberPicker> _secondsPicker;
        private Option<TextView> _hoursMinutesColon;
        private Option<TextView> _minutesSecondsColon;
        private Option<Button> _startCountdownButton;
        private readonly ISubject<Unit> _backButtonClickedStream = new Subject<Unit>();

        protected SleepModeSettingsComponent(IntPtr javaReference, JniHandleOwnership transfer): base(javaReference, transfer)
        {
            Init();
        }
        public SleepModeSettingsComponent(Context context) : base(context)
        {
            Init();
        }

        public SleepModeSettingsComponent(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SleepModeSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SleepModeSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// Static because it only reads the current theme; a None picker is left alone.
        /// </summary>
        private static void UpdatePickerTextColor(Option<NumberPicker> picker)
        {
            picker.MatchSome(p => p.UpdateTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()));
        }

        /// <summary>
        /// Reads AppTheme.Current on each call, so calling it after a theme switch repaints every
        /// found view in the new colours.
        /// </summary>
        public void UpdateAppTheme()
        {
            _title.MatchSome(title => title.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()));
            _separator.MatchSome(separator => separator.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid()));
            _hoursMinutesColon.MatchSome(hoursMinutesColon => hoursMinutesColon.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()));
            _minutesSecondsColon.MatchSome(minutesSecondsColon => minutesSecondsColon.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()));
            _backButton.MatchSome(backButton => backButton.TintColor = AppTheme.Current.ImageButtonTintColor.ToFormsColor());
            _startCountdownButton.MatchSome(startCountdownButton => startCountdownButton.SetTextColor(AppTheme.Current.RalmetraGreenButtonTextColor.ToAndroid()));
            UpdatePickerTextColor(_hoursPicker);
            UpdatePickerTextColor(_minutesPicker);
            UpdatePickerTextColor(_secondsPicker);
        }

        private void Init()
        {
            // Inflation must precede the FindViewById lookups below, and the typeface manager must
            // be resolved before any SetTypeface call uses it.
            Inflate(Context, Resource.Layout.view_sleep_mode_settings, this);

            _typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
            _title = FindViewById<TextView>(Resource.Id.title).SomeNotNull();
            _title.MatchSome(title =>
            {
                title.SetTypeface(_typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
                title.Text = StringResources.SleepMode;
            });

            _separator = FindViewById<View>(Resource.Id.separator).SomeNotNull();
            _hoursMinutesColon = FindViewById<TextView>(Resource.Id.tv_hours_minutes_colon).SomeNotNull();
            _hoursMinutesColon.MatchSome(hoursMinutesColon =>
                hoursMinutesColon.SetTypeface(_typefaceManager.MontserratSemiBold, TypefaceStyle.Bold));
            _minutesSecondsColon = FindViewById<TextView>(Resource.Id.tv_minutes_seconds_colon).SomeNotNull();
            _minutesSecondsColon.MatchSome(minutesSecondsColon =>
                minutesSecondsColon.SetTypeface(_typefaceManager.MontserratSemiBold, TypefaceStyle.Bold));

            _backButton = FindViewById<DroidImageButton>(Resource.Id.back_button).SomeNotNull();
            _backButton.MatchSome(backButton =>
            {
                backButton.Click += (sender, args) =>
                {
                    _backButtonClickedStream.OnNext(Unit.Default);
                };
            });

            _hoursPicker = FindViewById<NumberPicker>(Resource.Id.hours_picker).SomeNotNull();
            _hoursPicker.MatchSome(hoursPicker =>
            {
                InitNumberPicker(hoursPicker, MaxHoursNumber);
            });

            _minutesPicker = FindViewById<NumberPicker>(Resource.Id.minutes_picker).SomeNotNull();
            _minutesPicker.MatchSome(minutesPicker =>
            {
                InitNumberPicker(minutesPicker, MaxMinutesNumber);
            });

            _secondsPicker = FindViewById<NumberPicker>(Resource.Id.seconds_picker).SomeNotNull();
            _secondsPicker.MatchSome(secondsPicker =>
            {
                InitNumberPicker(secondsPicker, MaxSecondsNumber);
            });

            _startCountdownButton = FindViewById<Button>(Resource.Id.start_countdown_button).SomeNotNull();
            _startCountdownButton.MatchSome(startCountdownButton =>
            {
                startCountdownButton.SetTypeface(_typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
                startCountdownButton.Text = StringResources.StartCountdownText;
            });

            // Runs last because UpdateAppTheme silently skips any option that has not yet been
            // assigned a view.
            UpdateAppTheme();
        }

        public IObservable<Unit> BackButtonClickedStream => _backButtonClickedStream.AsObservable();
        private void InitNumberPicker(NumberPicker picker, int maxValue)
        {
            // Values run from 0 to maxValue inclusive, so the minutes picker has 60 entries, 0 to
            // 59.
            picker.MinValue = 0;
            picker.MaxValue = maxValue;
            // Each value is formatted with D2, so entry 7 is displayed as "07".
            picker.SetDisplayedValues(i => i.ToString(NumberPickerFormat));
            picker.SetTypeface(_typefaceManager.MontserratSemiBold);
            // All three pickers share one handler, so a settled scroll on any of them re-evaluates
            // the start button.
            picker.Scroll += OnScrollPicker;
        }

        private void OnScrollPicker(object sender, NumberPicker.ScrollEventArgs e)
        {
            // Only a finished scroll counts, and the intermediate touch-scroll and fling states
            // are ignored.
            if (e.ScrollState != NumberPickerScrollState.Idle)
                return;

            // The lambda below receives the button and all three pickers together as one tuple.
            var components = _startCountdownButton.Merge(_hoursPicker, _minutesPicker, _secondsPicker);

            components.MatchSome(o =>
            {
                var (startCountdownButton, hoursPicker, minutesPicker, secondsPicker) = o;
                // A countdown can start only for a non-zero duration: 0:00:00 disables the button,
                // while 0:00:01 enables it.
                startCountdownButton.Enabled = hoursPicker.Value != 0 || minutesPicker.Value != 0 || secondsPicker.Value != 0;
            });
        }

        /// <summary>
        /// Only the hours, minutes and seconds components are copied and days are dropped, so a
        /// TimeSpan of 1 day 2 hours sets the hours picker to 2. This does not go through
        /// OnScrollPicker, so the start button's enabled state is not recomputed here.
        /// </summary>
        public void SetTimeValue(TimeSpan time)
        {
            _hoursPicker.MatchSome(hoursPicker =>
            {
                hoursPicker.Value = time.Hours;
            });

            _minutesPicker.MatchSome(minutesPicker =>
            {
                minutesPicker.Value = time.Minutes;
            });

            _secondsPicker.MatchSome(secondsPicker =>
            {
                secondsPicker.Value = time.Seconds;
            });
        }

        public void SetStartCountdownCommand(ICommand command)
        {
            // A null command is rejected up front rather than failing later inside the click
            // handler.
            if (command is null)
                throw new ArgumentNullException(nameof(command));

            _startCountdownButton.MatchSome(startCountdownButton =>
            {
                // Each call adds another Click handler; the lambda captures the command and uses
                // it on every later click.
                startCountdownButton.Click += (sender, args) => OnStartCountdownButtonClicked(command);
            });
        }

        private void OnStartCountdownButtonClicked(ICommand command)
        {
            // Values are read at click time rather than cached, so the duration is whatever the
            // pickers show when the button is tapped.
            var pickers = _hoursPicker.Merge(_minutesPicker, _secondsPicker);

            pickers.MatchSome(o =>
            {
                var (hoursPicker, minutesPicker, secondsPicker) = o;
                // With pickers at 1, 30 and 0, this executes the command with a TimeSpan of 1 hour
                // 30 minutes.
                command.Execute(new TimeSpan(hoursPicker.Value, minutesPicker.Value, secondsPicker.Value));
            });
        }
    }
}

/*
 * Builds the player's audio settings panel as a custom RelativeLayout: every constructor runs
 * Init, which inflates the layout into this view, looks up its child views, sets fonts and
 * localized captions, hooks row clicks to Rx subjects and applies the current theme colors. Each
 * found view is held as an Option, so a view missing from the layout is skipped by every later
 * update. Callers push values in through the Set methods, read row taps from the four public click
 * streams, and call UpdateAppTheme again whenever the theme changes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Player.Settings
{
	public class AudioSettingsComponent : RelativeLayout
	{
		/// <summary>
		/// Init wraps each child view with SomeNotNull; a None means FindViewById found nothing,
		/// and every method here then does nothing for that view.
		/// </summary>
		private Option<TextView> _sleepModeLabel;
		private Option<SwitchCompat> _sleepModeSwitch;
		private Option<TextView> _sleepModeValueLabel;
		private Option<global::Android.Views.View> _sleepModeSeparator;
		/// <summary>
		/// These subjects are fed by the Click handlers wired in Init. A subscriber only sees taps
		/// made after it subscribes, because nothing is replayed. They are exposed below only
		/// through AsObservable, so outside code cannot push values into them.
		/// </summary>
		private readonly ISubject<Unit> _playbackSpeedLayoutClickedStream = new Subject<Unit>();
		private readonly ISubject<Unit> _jumpForwardSpeedLayoutClickedStream = new Subject<Unit>();
		private readonly ISubject<Unit> _jumpBackwardSpeedLayoutClickedStream = new Subject<Unit>();
		private readonly ISubject<Unit> _sleepModeLayoutClickedStream = new Subject<Unit>();
		private Option<TextView> _playbackSpeedLabel;
		private Option<TextView> _playbackSpeedValueLabel;
		private Option<global::Android.Views.View> _playbackSpeedSeparator;
		private Option<ImageView> _playbackSpeedImage;
		private Option<TextView> _jumpForwardLabel;
		private Option<TextView> _jumpForwardValueLabel;
		private Option<global::Android.Views.View> _jumpForwardSeparator;
		private Option<ImageView> _jumpForwardImage;
		private Option<TextView> _jumpBackwardLabel;
		private Option<TextView> _jumpBackwardValueLabel;
		private Option<ImageView> _jumpBackwardImage;

		/// <summary>
		/// The runtime uses this constructor to wrap an existing Java object. It also runs Init, so
		/// the child lookups and handlers exist whichever constructor creates the view.
		/// </summary>
		protected AudioSettingsComponent(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(
			javaReference, transfer)
		{
			Init();
		}

		public AudioSettingsComponent(Context context) : base(context)
		{
			Init();
		}

		public AudioSettingsComponent(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
		}

		public AudioSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
			defStyleAttr)
		{
			Init();
		}

		public AudioSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
			context, attrs, defStyleAttr, defStyleRes)
		{
			Init();
		}

		/// <summary>
		/// Reads AppTheme.Current on every call, so calling it after a theme change recolors the
		/// views in place. Primary labels, value labels, separators and icon tints each take their
		/// own theme color. The sleep mode switch is not touched, and neither is a jump backward
		/// separator, which has no field.
		/// </summary>
		public void UpdateAppTheme()
		{
			_sleepModeLabel.MatchSome(sleepModeLabel => { sleepModeLabel.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()); });
			_sleepModeValueLabel.MatchSome(sleepModeValueLabel => { sleepModeValueLabel.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid()); });
			_sleepModeSeparator.MatchSome(sleepModeSeparator => { sleepModeSeparator.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid()); });
			_playbackSpeedLabel.MatchSome(playbackSpeedLabel => { playbackSpeedLabel.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()); });
			_playbackSpeedValueLabel.MatchSome(playbackSpeedValueLabel => { playbackSpeedValueLabel.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid()); });
			_playbackSpeedSeparator.MatchSome(playbackSpeedSeparator => { playbackSpeedSeparator.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid()); });
			_playbackSpeedImage.MatchSome(playbackSpeedImage => { playbackSpeedImage.SetColorFilter(AppTheme.Current.ImageColor.ToAndroid()); });
			_jumpForwardLabel.MatchSome(jumpForwardLabel => { jumpForwardLabel.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()); });
			_jumpForwardValueLabel.MatchSome(jumpForwardValueLabel => { jumpForwardValueLabel.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid()); });
			_jumpForwardSeparator.MatchSome(jumpForwardSeparator => { jumpForwardSeparator.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid()); });
			_jumpForwardImage.MatchSome(jumpForwardImage => { jumpForwardImage.SetColorFilter(AppTheme.Current.ImageColor.ToAndroid()); });
			_jumpBackwardLabel.MatchSome(jumpBackwardLabel => { jumpBackwardLabel.SetTextColor(AppTheme.Current.PrimaryLabelTextColor.ToAndroid()); });
			_jumpBackwardValueLabel.MatchSome(jumpBackwardValueLabel => { jumpBackwardValueLabel.SetTextColor(AppTheme.Current.SecondaryLabelTextColor.ToAndroid()); });
			_jumpBackwardImage.MatchSome(jumpBackwardImage => { jumpBackwardImage.SetColorFilter(AppTheme.Current.ImageColor.ToAndroid()); });
		}

		private void Init()
		{
			// Attaching the inflated layout to this view is what lets the FindViewById calls below
			// find the children, so this step must come first.
			Inflate(Context, Resource.Layout.component_audio_settings, this);
			// The typeface manager is resolved from the shared container once and reused for every
			// label's semibold font.
			var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
			
			_sleepModeLabel = FindViewById<TextView>(Resource.Id.tvSleepMode).SomeNotNull();
			_sleepModeLabel.MatchSome(sleepModeLabel =>
			{
				sleepModeLabel.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
                sleepModeLabel.Text = StringResources.SleepMode;
			});
			_sleepModeSwitch = FindViewById<SwitchCompat>(Resource.Id.swSleepModeSwitch).SomeNotNull();
			var sleepModeValueLayout = FindViewById<RelativeLayout>(Resource.Id.rlSleepModeChanger).SomeNotNull();
			sleepModeValueLayout.MatchSome(valueLayout =>
			{
				// A tap anywhere on the row emits one Unit. This handler is never removed here.
				valueLayout.Click += (sender, args) => _sleepModeLayoutClickedStream.OnNext(Unit.Default);
			});
			_sleepModeValueLabel = FindViewById<TextView>(Resource.Id.tvSleepModeValue).SomeNotNull();
			_sleepModeValueLabel.MatchSome(sleepModeValueLabel =>
			{
				sleepModeValueLabel.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
			});
			_sleepModeSeparator = FindViewById<global::Android.Views.View>(Resource.Id.vSleepModeSeparator).SomeNotNull();

			var playbackspeedLayout = FindViewById<RelativeLayout>(Resource.Id.rlPlaybackSpeedChanger).SomeNotNull();
			playbackspeedLayout.MatchSome(speedLayout =>
			{
				speedLayout.Click += (sender, args) => _playbackSpeedLayoutClickedStream.OnNext(Unit.Default);
			});
			_playbackSpeedLabel = FindViewById<TextView>(Resource.Id.tvPlaybackSpeed).SomeNotNull();
			_playbackSpeedLabel.MatchSome(playbackSpeedLabel =>
			{
				playbackSpeedLabel.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
				playbackSpeedLabel.Text = StringResources.PlaybackSpeed;
			});
			_playbackSpeedValueLabel = FindViewById<TextView>(Resource.Id.tvPlaybackSpeedValue).SomeNotNull();
			_playbackSpeedSeparator = FindViewById<global::Android.Views.View>(Resource.Id.vPlaybackSpeedSeparator).SomeNotNull();
			_playbackSpeedImage = FindViewById<ImageView>(Resource.Id.ivPlaybackSpeedIcon).SomeNotNull();

			var jumpForwardLayout = FindViewById<RelativeLayout>(Resource.Id.rlJumpForwardChanger).SomeNotNull();
			jumpForwardLayout.MatchSome(forwardLayout =>
			{
				forwardLayout.Click += (sender, args) => _jumpForwardSpeedLayoutClickedStream.OnNext(Unit.Default);
			});
			_jumpForwardLabel = FindViewById<TextView>(Resource.Id.tvJumpForward).SomeNotNull();
			_jumpForwardLabel.MatchSome(jumpForwardLabel =>
			{
				jumpForwardLabel.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
				jumpForwardLabel.Text = StringResources.JumpForward;
			});
			_jumpForwardValueLabel = FindViewById<TextView>(Resource.Id.tvJumpForwardValue).SomeNotNull();
			_jumpForwardSeparator = FindViewById<global::Android.Views.View>(Resource.Id.vJumpForwardSeparator).SomeNotNull();
			_jumpForwardImage = FindViewById<ImageView>(Resource.Id.ivJumpForwardIcon).SomeNotNull();

			var jumpBackwardLayout = FindViewById<RelativeLayout>(Resource.Id.rlJumpBackwardChanger).SomeNotNull();
			jumpBackwardLayout.MatchSome(backwardLayout =>
			{
				backwardLayout.Click += (sender, args) => _jumpBackwardSpeedLayoutClickedStream.OnNext(Unit.Default);
			});
			_jumpBackwardLabel = FindViewById<TextView>(Resource.Id.tvJumpBackward).SomeNotNull();
			_jumpBackwardLabel.MatchSome(jumpBackwardLabel =>
			{
				jumpBackwardLabel.SetTypeface(typefaceManager.MontserratSemiBold, TypefaceStyle.Bold);
				jumpBackwardLabel.Text = StringResources.JumpBackward;
			});
			_jumpBackwardValueLabel = FindViewById<TextView>(Resource.Id.tvJumpBackwardValue).SomeNotNull();
			_jumpBackwardImage = FindViewById<ImageView>(Resource.Id.ivJumpBackwardIcon).SomeNotNull();
			
			// Runs last so that every field is already assigned. Without it, the views would keep
			// the layout's own colors until a caller invokes UpdateAppTheme.
			UpdateAppTheme();
		}

		public IObservable<Unit> PlaybackSpeedLayoutClickedStream => _playbackSpeedLayoutClickedStream.AsObservable();
		public IObservable<Unit> JumpForwardSpeedLayoutClickedStream => _jumpForwardSpeedLayoutClickedStream.AsObservable();
		public IObservable<Unit> JumpBackwardSpeedLayoutClickedStream => _jumpBackwardSpeedLayoutClickedStream.AsObservable();
		public IObservable<Unit> SleepModeLayoutClickedStream => _sleepModeLayoutClickedStream.AsObservable();

		/// <summary>
		/// Formats with one decimal in the invariant culture, so the number uses a period whatever
		/// the device locale. For example, 2 becomes "2.0" and 0.5 becomes "0.5" before being
		/// inserted into the localized format.
		/// </summary>
		public void SetPlaybackSpeedLabel(double playbackSpeed)
		{
			_playbackSpeedValueLabel.MatchSome(playbackSpeedValueLabel =>
			{
				playbackSpeedValueLabel.Text = string.Format(StringResources.PlaybackSpeedFormat,
					playbackSpeed.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
			});
		}

		/// <summary>
		/// The integer seconds go into the localized format string unchanged, so 30 is placed as
		/// "30"; any unit text comes from the format itself.
		/// </summary>
		public void SetJumpForwardLabel(int intervalInSeconds)
		{
			_jumpForwardValueLabel.MatchSome(jumpForwardValueLabel =>
			{
				jumpForwardValueLabel.Text = string.Format(StringResources.JumpForwardFormat,
					intervalInSeconds);
			});
		}

		public void SetJumpBackwardLabel(int intervalInSeconds)
		{
			_jumpBackwardValueLabel.MatchSome(jumpBackwardValueLabel =>
			{
				jumpBackwardValueLabel.Text = string.Format(StringResources.JumpBackwardFormat, intervalInSeconds);
			});
		}

		/// <summary>
		/// The custom format shows only the hours, minutes and seconds components. A span of 1 hour
		/// 5 minutes 30 seconds shows "01:05:30", while 1 day 2 hours shows "02:00:00" because days
		/// are not part of the pattern.
		/// </summary>
		public void SetSleepModeLabel(TimeSpan sleepModeValue)
		{
            _sleepModeValueLabel.MatchSome(sleepModeValueLabel =>
            {
                sleepModeValueLabel.Text = sleepModeValue.ToString(@"hh\:mm\:ss");
            });
		}

		/// <summary>
		/// Setting Checked directly does not raise Click, so it does not run the command attached
		/// by SetSwitchCommand.
		/// </summary>
		public void SetSleepModeSwitchState(bool state)
		{
			_sleepModeSwitch.MatchSome(sleepModeSwitch => { sleepModeSwitch.Checked = state; });
		}

		/// <summary>
		/// Each call adds another Click handler and none is removed, so after two calls both
		/// commands run on each tap. The command gets a null parameter and runs after the user's
		/// tap has already flipped the switch.
		/// </summary>
		public void SetSwitchCommand(ICommand command)
		{
			_sleepModeSwitch.MatchSome(sleepModeSwitch =>
			{
				sleepModeSwitch.Click += (sender, args) =>
				{
					command.Execute(null);
				};
			});
		}
	}
}

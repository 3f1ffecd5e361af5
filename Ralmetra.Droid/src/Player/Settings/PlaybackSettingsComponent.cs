/*
 * A settings panel view that inflates its layout into itself, paints the settings container with
 * the current dialog background, and turns taps on the overlay view into a stream of Unit signals.
 * Every constructor, including the one used when wrapping an existing Java object, runs the same
 * Init.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Theme;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms.Platform.Android;
using Optional;

namespace Ralmetra.Droid.Player.Settings
{
    public class PlaybackSettingsComponent : FrameLayout
    {
        /// <summary>
        /// Looked up again on every access rather than cached, and it only resolves after Init has
        /// inflated the layout.
        /// </summary>
        private View OverlayView => FindViewById<View>(Resource.Id.v_overlay);
        private readonly ISubject<Unit> _overlayTappedStream = new Subject<Unit>();

        public PlaybackSettingsComponent(Context context) : base(context)
        {
            Init();
        }

        public PlaybackSettingsComponent(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public PlaybackSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public PlaybackSettingsComponent(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected PlaybackSettingsComponent(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// AsObservable hides the subject, so subscribers can listen but cannot push values into
        /// it.
        /// </summary>
        public IObservable<Unit> OverlayTappedStream => _overlayTappedStream.AsObservable();

        public void UpdateTheme()
        {
            // SomeNotNull turns a missing container into None, so a layout without it skips the
            // colour change instead of throwing.
            var component = FindViewById<FrameLayout>(Resource.Id.container_settings).SomeNotNull();
            component.MatchSome(c => c.SetBackgroundColor(AppTheme.Current.DialogBackground.ToAndroid()));
        }

        private void Init()
        {
            // Inflation has to come first because UpdateTheme and OverlayView both search the
            // inflated children.
            Inflate(Context, Resource.Layout.view_playback_settings, this);
            UpdateTheme();
            OverlayView.Click += (sender, args) => _overlayTappedStream.OnNext(Unit.Default);
        }
    }
}

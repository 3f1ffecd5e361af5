/*
 * A RelativeLayout that inflates the playback_cover layout into itself and exposes its children
 * (cover image, fragment text, sleep-mode container, cancel button, donut progress and
 * remaining-time text) as properties. Every constructor calls Init, so the properties are filled
 * once construction ends. A property is null when the layout has no view with that id.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Com.Github.Lzyzsd.Circleprogress;
using Ralmetra.Droid.Renderers;
using Ralmetra.Theme;

namespace Ralmetra.Droid.Controls
{
    public class PlaybackCoverLayout : RelativeLayout
    {
        /// <summary>
        /// This JNI handle constructor calls Init as well, the same way as the context-based
        /// constructors.
        /// </summary>
        protected PlaybackCoverLayout(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        public PlaybackCoverLayout(Context context)
            : base(context)
        {
            Init();
        }

        public PlaybackCoverLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public PlaybackCoverLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public PlaybackCoverLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// Inflating with this as the root attaches the children under this layout, so the
        /// FindViewById calls that follow search them.
        /// </summary>
        private void Init()
        {
            Inflate(Context, Resource.Layout.playback_cover, this);

            CoverView = FindViewById<ImageView>(Resource.Id.cover);
            FragmentTextView = FindViewById<TextView>(Resource.Id.fragmentText);
            SleepModeContainer = FindViewById<RelativeLayout>(Resource.Id.sleep_mode_container);
            CancelSleepModeButton = FindViewById<DroidRoundedButton>(Resource.Id.cancel_sleep_mode_button);
            DonutProgress = FindViewById<DonutProgress>(Resource.Id.donutProgress);
            TimeLeftTextView = FindViewById<TextView>(Resource.Id.time_tv);
        }

        /// <summary>
        /// The setters are private and assigned only in Init, so callers read views owned by this
        /// layout.
        /// </summary>
        public ImageView CoverView { get; private set; }
        public TextView FragmentTextView { get; private set; }
        public RelativeLayout SleepModeContainer { get; private set; }
        public DroidRoundedButton CancelSleepModeButton { get; private set; }
        public DonutProgress DonutProgress { get; private set; }
        public TextView TimeLeftTextView { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.Droid.Showcase.Interfaces;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace Ralmetra.Droid.Showcase
{
    /// <summary>
    /// A hint laid over a screen: a coloured layer with a cut-out around the view it points at and
    /// a custom layout filled by its inflate listener. A hint with a show-once key is shown only
    /// the first time (the key is kept in the "PrefShowCaseView" preferences); a touch closes it
    /// when it closes on touch.
    /// </summary>
    public class ShowCaseView : FrameLayout
    {
        private const string PrefName = "PrefShowCaseView";

        /// <summary>The hints on screen, the latest last.</summary>
        private static readonly List<ShowCaseView> Shown = new List<ShowCaseView>();

        private readonly Activity _activity;
        private readonly Builder _settings;
        private Color _backgroundColor;

        private ShowCaseView(Activity activity, Builder settings) : base(activity)
        {
            _activity = activity;
            _settings = settings;
            _backgroundColor = settings.Background;
        }

        /// <summary>Raised when the hint has gone, or at once when it is not shown (a queue then goes on).</summary>
        internal event Action Dismissed;

        public IOnViewInflateListener InflateListener => _settings.InflateListener;

        public View FocusedView => _settings.FocusView;

        public FocusShape Shape => _settings.Shape;

        public static ShowCaseView GetCurrentShowCaseView(Activity activity)
        {
            lock (Shown)
            {
                return Shown.LastOrDefault(view => view._activity == activity);
            }
        }

        public static void HideCurrent(Activity activity) => GetCurrentShowCaseView(activity)?.Hide();

        public static bool IsVisible(Activity activity) => GetCurrentShowCaseView(activity) != null;

        /// <summary>
        /// Puts the hint on its root (the activity's window unless another root was given); false when
        /// its show-once key says it was shown already.
        /// </summary>
        public bool Show()
        {
            if (_settings.ShowOnceKey != null && Preferences.GetBoolean(_settings.ShowOnceKey, false))
            {
                Dismissed?.Invoke();
                return false;
            }

            SetBackgroundColor(_backgroundColor);
            SetFitsSystemWindows(_settings.FitsSystemWindows);
            InflateCustomView();
            var root = _settings.RootView ?? (ViewGroup)_activity.Window.DecorView;
            root.AddView(this);
            lock (Shown)
            {
                Shown.Add(this);
            }

            if (_settings.ShowOnceKey != null)
            {
                Preferences.Edit().PutBoolean(_settings.ShowOnceKey, true).Apply();
            }

            _settings.Listener?.OnEnterAnimationEnd();
            return true;
        }

        public void Hide()
        {
            lock (Shown)
            {
                if (!Shown.Remove(this))
                {
                    return;
                }
            }

            (Parent as ViewGroup)?.RemoveView(this);
            _settings.Listener?.OnExitAnimationEnd();
            _settings.Listener?.OnReset();
            Dismissed?.Invoke();
        }

        public void UpdateBackgroundColor(Color color)
        {
            _backgroundColor = color;
            SetBackgroundColor(color);
        }

        /// <summary>Inflates the custom layout again and lets its listener fill it (after a theme change).</summary>
        public void RefreshCustomView()
        {
            RemoveAllViews();
            InflateCustomView();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (_settings.CloseOnTouchEnabled)
            {
                Hide();
            }

            return true;
        }

        private ISharedPreferences Preferences => _activity.GetSharedPreferences(PrefName, FileCreationMode.Private);

        private void InflateCustomView()
        {
            if (_settings.LayoutId == 0)
            {
                return;
            }

            var view = LayoutInflater.From(_activity).Inflate(_settings.LayoutId, this, false);
            AddView(view);
            _settings.InflateListener?.OnViewInflated(view);
        }

        /// <summary>
        /// The settings of one hint; Build makes the hint.
        /// </summary>
        public class Builder
        {
            internal Activity Activity { get; private set; }
            internal View FocusView { get; private set; }
            internal bool CloseOnTouchEnabled { get; private set; }
            internal FocusShape Shape { get; private set; } = Showcase.FocusShape.Circle;
            internal IAnimationListener Listener { get; private set; }
            internal bool FocusAnimationEnabled { get; private set; } = true;
            internal bool FitsSystemWindows { get; private set; }
            internal Color Background { get; private set; }
            internal int LayoutId { get; private set; }
            internal IOnViewInflateListener InflateListener { get; private set; }
            internal ViewGroup RootView { get; private set; }
            internal string ShowOnceKey { get; private set; }

            public Builder Context(Activity activity)
            {
                Activity = activity;
                return this;
            }

            public Builder FocusOn(View view)
            {
                FocusView = view;
                return this;
            }

            public Builder CloseOnTouch(bool closeOnTouch)
            {
                CloseOnTouchEnabled = closeOnTouch;
                return this;
            }

            public Builder FocusShape(FocusShape shape)
            {
                Shape = shape;
                return this;
            }

            public Builder AnimationListener(IAnimationListener listener)
            {
                Listener = listener;
                return this;
            }

            public Builder DisableFocusAnimation()
            {
                FocusAnimationEnabled = false;
                return this;
            }

            public Builder FitSystemWindows(bool fitSystemWindows)
            {
                FitsSystemWindows = fitSystemWindows;
                return this;
            }

            public Builder BackgroundColor(Color color)
            {
                Background = color;
                return this;
            }

            public Builder CustomView(int layoutId, IOnViewInflateListener listener)
            {
                LayoutId = layoutId;
                InflateListener = listener;
                return this;
            }

            public Builder Root(ViewGroup root)
            {
                RootView = root;
                return this;
            }

            public Builder ShowOnce(string key)
            {
                ShowOnceKey = key;
                return this;
            }

            public ShowCaseView Build()
            {
                if (Activity == null)
                {
                    throw new InvalidOperationException("A hint needs the activity it is shown on");
                }

                return new ShowCaseView(Activity, this);
            }
        }
    }
}

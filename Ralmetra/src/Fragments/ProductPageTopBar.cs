/*
 * Top bar for the product page, with a back button and a settings button. Both buttons are looked
 * up once and cached in fields, and OnCreateView clears the caches so each new view is looked up
 * again. Callers add or remove back-button click handlers through the two public methods, which do
 * nothing when the layout has no back button. The settings button opens settings through
 * _settingsProvider.
 */
using System;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities.Interfaces;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using static Ralmetra.Mobile.Common.Comm.ISyncManager;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    public class ProductPageTopBar : BaseTopBarFragment
    {
        private ImageButton _backButton;
        private ImageButton _settingsButton;

        /// <summary>
        /// Cached after the first lookup; the cache is cleared whenever the view is recreated.
        /// </summary>
        protected ImageButton BackButton
        {
            get
            {
                if (_backButton == null)
                {
                    _backButton = View.FindViewById<ImageButton>(Resource.Id.BackButton);
                }
                return _backButton;
            }
        }

        protected ImageButton SettingsButton
        {
            get
            {
                if (_settingsButton == null)
                {
                    _settingsButton = View.FindViewById<ImageButton>(Resource.Id.SettingsButton);
                }
                return _settingsButton;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            // Without clearing these, the getters would keep returning buttons from a view that
            // has been destroyed.
            _backButton = null;
            _settingsButton = null;
            var view = inflater.Inflate(Resource.Layout.ProductPageTopBar, container, false);

            SetBackground(view as ViewGroup);

            return view;
        }

        public override void OnActivityCreated(global::Android.OS.Bundle p0)
        {
            base.OnActivityCreated(p0);

            if (SettingsButton != null)
            {
                // An anonymous delegate cannot be unsubscribed later; it is released together with
                // the button when the view goes away.
                SettingsButton.Click += delegate
                {
                    _settingsProvider.ShowSettings();
                };
            }
        }

        /// <summary>
        /// Call only once the view exists: the first lookup reads View directly. Each call adds one
        /// more handler, so adding the same handler twice runs it twice per click.
        /// </summary>
        public void AddBackButtonAction(EventHandler eHandler)
        {
            if (BackButton != null)
            {
                BackButton.Click += eHandler;
            }
        }

        public void RemoveBackButtonAction(EventHandler eHandler)
        {
            // Removal works only for the same delegate instance that was passed to
            // AddBackButtonAction.
            if (BackButton != null)
            {
                BackButton.Click -= eHandler;
            }
        }
    }
}

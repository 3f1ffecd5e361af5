/*
 * Top bar for the My Ralmetra screen, built on SyncTopBar. It inflates its own layout, applies the
 * shared background, and wires the settings button to _settingsProvider.ShowSettings. The click
 * handler is attached in OnActivityCreated and detached in OnDestroyView.
 */
using System;
using Android.Views;
using Android.Widget;
using Ralmetra.Mobile.Common.Comm;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
	public class MyRalmetraTopBar : SyncTopBar
    {
        public const string Tag = "MyRalmetraTopBar";

        protected override ImageView Logo
        {
            get { return View?.FindViewById<ImageView>(Resource.Id.RalmetraLogoImageView); }
        }

        protected ImageButton SettingsButton
        {
            get { return View?.FindViewById<ImageButton>(Resource.Id.SettingsButton); }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            // Clears the inherited destroyed flag before a new view is inflated.
            _isViewDestroyed = false;

            var view = inflater.Inflate(Resource.Layout.MyRalmetraTopBar, container, false);

            SetBackground(view as ViewGroup);

            return view;
        }

        public override void OnActivityCreated(global::Android.OS.Bundle p0)
        {
            base.OnActivityCreated(p0);

            if (SettingsButton != null)
            {
                SettingsButton.Click += SettingsButtonClick;
            }
        }

        private void SettingsButtonClick(object sender, EventArgs e)
        {
            _settingsProvider.ShowSettings();
        }

        public override void OnDestroyView()
        {
            if (SettingsButton != null)
            {
                // Detached before base.OnDestroyView, while the button can still be looked up
                // through View.
                SettingsButton.Click -= SettingsButtonClick;
            }

            base.OnDestroyView();
        }
    }
}

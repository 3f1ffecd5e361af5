using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities.Interfaces;
using Ralmetra.Mobile.Common.ViewModels;
using Ralmetra.Mobile.IoC;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// The shelf tab's top bar: back out of a collection and edit the shelf go to the activity
    /// (IShelfCommandHandler), settings to its settings; UpdateStatus shows the shelf's state
    /// (the back button while there is a collection or picking to leave, the edit button pressed in
    /// edit mode).
    /// </summary>
    public class ShelfsTopBar : SyncTopBar
    {
        protected override ImageView Logo => View?.FindViewById<ImageView>(Resource.Id.RalmetraLogoImageView);

        protected ImageButton BackButton => View?.FindViewById<ImageButton>(Resource.Id.BackButton);

        protected ImageButton EditButton => View?.FindViewById<ImageButton>(Resource.Id.EditButton);

        protected ImageButton SettingsButton => View?.FindViewById<ImageButton>(Resource.Id.SettingsButton);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return InflateTopBar(inflater, container, Resource.Layout.Layout_ShelfsTopBar);
        }

        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            ExecuteIfViewExists(BackButton, button => button.Click += BackButtonClick);
            ExecuteIfViewExists(EditButton, button => button.Click += EditButtonClick);
            ExecuteIfViewExists(SettingsButton, button => button.Click += SettingsButtonClick);
            UpdateStatus();
        }

        public override void OnDestroyView()
        {
            ExecuteIfViewExists(BackButton, button => button.Click -= BackButtonClick);
            ExecuteIfViewExists(EditButton, button => button.Click -= EditButtonClick);
            ExecuteIfViewExists(SettingsButton, button => button.Click -= SettingsButtonClick);
            base.OnDestroyView();
        }

        public void UpdateStatus()
        {
            var shelves = IoCContainer.Instance.Resolve<IBookshelvesViewModel>();
            ExecuteIfViewExists(BackButton, button =>
                button.Visibility = shelves.HasSelectedCollection || shelves.IsInPickingMode ? ViewStates.Visible : ViewStates.Gone);
            ExecuteIfViewExists(EditButton, button => button.Selected = shelves.IsInEditMode);
        }

        /// <summary>
        /// Puts the focus on the bar's first button that is shown.
        /// </summary>
        public void Focus()
        {
            foreach (var button in new[] { BackButton, EditButton, SettingsButton })
            {
                if (button != null && button.Visibility == ViewStates.Visible)
                {
                    button.Focusable = true;
                    button.RequestFocus();
                    return;
                }
            }
        }

        private void BackButtonClick(object sender, EventArgs e) => (Activity as IShelfCommandHandler)?.BackRequested();

        private void EditButtonClick(object sender, EventArgs e) => (Activity as IShelfCommandHandler)?.EditShelfRequested();

        private void SettingsButtonClick(object sender, EventArgs e) => _settingsProvider?.ShowSettings();
    }
}

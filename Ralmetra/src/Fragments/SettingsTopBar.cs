using System;
using Android.OS;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// The settings screen's top bar: a back-button bar whose back leaves the screen as the
    /// device's back does.
    /// </summary>
    public class SettingsTopBar : SignUpTopBar
    {
        protected override int LayoutId => Resource.Layout.Layout_SettingsTopBar;

        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            ExecuteIfViewExists(BackButton, button => button.Click += BackButtonClick);
        }

        public override void OnDestroyView()
        {
            ExecuteIfViewExists(BackButton, button => button.Click -= BackButtonClick);
            base.OnDestroyView();
        }

        private void BackButtonClick(object sender, EventArgs e)
        {
            Activity?.OnBackPressed();
        }
    }
}

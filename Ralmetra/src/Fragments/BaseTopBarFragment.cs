using Android.App;
using Android.Views;
using Ralmetra.Activities;
using Ralmetra.Activities.Interfaces;
using Ralmetra.Extensions;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// Base of the older app's top bars: a fragment whose activity opens the settings
    /// (ISettingsProvider) and draws the bar's background.
    /// </summary>
    public abstract class BaseTopBarFragment : BaseFragment
    {
        protected ISettingsProvider _settingsProvider;

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            _settingsProvider = activity as ISettingsProvider;
        }

        public override void OnDetach()
        {
            _settingsProvider = null;
            base.OnDetach();
        }

        /// <summary>
        /// The bar's view: its layout on the bar's background.
        /// </summary>
        protected View InflateTopBar(LayoutInflater inflater, ViewGroup container, int layoutId)
        {
            _isViewDestroyed = false;
            var view = inflater.Inflate(layoutId, container, false);
            SetBackground(view as ViewGroup);
            return view;
        }

        protected void SetBackground(ViewGroup view)
        {
            view.SetTopBarBackground();
        }
    }
}

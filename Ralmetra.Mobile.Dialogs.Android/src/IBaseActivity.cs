using Android.Content;

namespace Ralmetra.Mobile.UI
{
    /// <summary>
    /// The activity the dialogs are shown on (the old app's BaseActivity): its context, whether it is
    /// on screen or finishing, and the (support) fragment manager the dialog fragments are added to.
    /// </summary>
    public interface IBaseActivity
    {
        global::Android.App.Activity Activity { get; }

        Context Context { get; }

        bool IsVisible { get; }

        bool IsFinishing { get; }

        AndroidX.Fragment.App.FragmentManager SupportFragmentManager { get; }
    }
}

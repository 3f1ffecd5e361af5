using Android.Content;
using Android.Support.V4.App;

namespace Ralmetra.Mobile.UI
{
    /// <summary>
    /// The activity the dialogs are shown on (the old app's BaseActivity): its context, whether it is
    /// on screen or finishing, and the fragment manager the dialog fragments are added to.
    /// </summary>
    public interface IBaseActivity
    {
        global::Android.App.Activity Activity { get; }

        Context Context { get; }

        bool IsVisible { get; }

        bool IsFinishing { get; }

        FragmentManager SupportFragmentManager { get; }
    }
}

/*
 * Extension helpers that dialog code uses on an activity. CanShowDialog is true only when the
 * activity exists, is visible and is not finishing. The two FindDialog overloads look up a
 * fragment by tag in the support fragment manager. They return null when no fragment has that tag
 * or when it is not of the requested type.
 */
using Android.OS;
using Ralmetra.Mobile.UI;
using AndroidFragment = Android.Support.V4.App.Fragment;
using AndroidDialogFragment = Android.Support.V4.App.DialogFragment;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public static class BaseActivityExtensions
    {
        public static bool CanShowDialog(this IBaseActivity currentActivity)
        {
            return currentActivity != null && currentActivity.IsVisible && !currentActivity.IsFinishing;
        }

        public static T FindDialog<T>(this IBaseActivity currentActivity, string tag) where T : AndroidDialogFragment
        {
            return currentActivity.SupportFragmentManager.FindFragmentByTag(tag) as T;
        }

        public static AndroidFragment FindDialog(this IBaseActivity currentActivity, string tag)
        {
            return currentActivity.SupportFragmentManager.FindFragmentByTag(tag) as AndroidFragment;
        }
    }
}

using System;
using Android.App;
using Android.Content;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Db;
using Uri = Android.Net.Uri;

namespace Ralmetra.Activities
{
    /// <summary>
    /// What the older app's screens do alike: when the server asks for a newer app, the update
    /// dialog, whose answer opens the app's store page or the service's website.
    /// </summary>
    public static class ActivityHelper
    {
        public static void ShowAppUpdateRequiredDialog(Activity activity)
        {
            IoCContainer.Instance.Resolve<IAndroidDialogService>().ShowAppUpdateRequiredDialog().Subscribe(result =>
            {
                switch (result)
                {
                    case AppUpdateRequiredDialogResult.OpenAppStore:
                        OpenPage(activity, "market://details?id=" + activity.PackageName);
                        break;
                    case AppUpdateRequiredDialogResult.OpenRalmetraWebsite:
                        OpenPage(activity, "https://" + Config.Instance.ServerAddress);
                        break;
                }
            });
        }

        private static void OpenPage(Activity activity, string url)
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);
            activity.StartActivity(intent);
        }
    }
}

using System;
using Android.Content;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// What the older app's screens do alike on an activity.
	/// </summary>
	public static class ActivityHelper
	{
		/// <summary>
		/// Tells that the app must be updated (the server refuses this version) and opens what the user picks:
		/// the app's page in the store from the activity, or the service's website in the browser.
		/// </summary>
		public static void ShowAppUpdateRequiredDialog(global::Android.App.Activity activity)
		{
			IoCContainer.Instance.Resolve<IAndroidDialogService>().ShowAppUpdateRequiredDialog().Subscribe(result =>
			{
				if (result == AppUpdateRequiredDialogResult.OpenAppStore)
				{
					activity.StartActivity(new Intent(Intent.ActionView,
						global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
				}
				else if (result == AppUpdateRequiredDialogResult.OpenRalmetraWebsite)
				{
					IoCContainer.Instance.Resolve<IExternalBrowserService>().Open(UniversalAddressType.Catalogue);
				}
			});
		}
	}
}

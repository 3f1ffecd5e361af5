// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.App.NavUtils: an activity's parent is the one its
// [Activity(ParentActivity = ...)] names, as the manifest would say.
using System;
using System.Reflection;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public partial class NavUtils : Java.Lang.Object
	{
		static Type ParentActivityType(Activity sourceActivity)
			=> sourceActivity.GetType().GetCustomAttribute<ActivityAttribute>()?.ParentActivity;

		public static string GetParentActivityName(Activity sourceActivity) => ParentActivityType(sourceActivity)?.FullName;

		public static Intent GetParentActivityIntent(Activity sourceActivity)
		{
			var parent = ParentActivityType(sourceActivity);
			return parent == null ? null : new Intent(sourceActivity, parent);
		}

		/// <summary>As Activity.navigateUpTo: the parent is started with the intent and the activity finishes.</summary>
		public static void NavigateUpTo(Activity sourceActivity, Intent upIntent)
		{
			sourceActivity.StartActivity(upIntent);
			sourceActivity.Finish();
		}
	}
}

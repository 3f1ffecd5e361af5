/*
 * Caches a view lookup in the caller's ref field, searching the activity only while that field is
 * still null.
 */
using Android.App;
using Android.Widget;

namespace Ralmetra.Extensions
{
	public static class ActivityExtensions {
		public static T FindById<T> (this Activity activity, int id, ref T field)
			where T : global::Android.Views.View
		{
			if (field == null)
			{
				field = activity.FindViewById<T>(id);
			}
			
			return field;
		}
	}
}

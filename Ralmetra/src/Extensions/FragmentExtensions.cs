/*
 * Caches a view lookup in the caller's field, searching only when the fragment has a view and the
 * field is still null.
 */
using Android.App;
using Android.Widget;

namespace Ralmetra.Extensions
{
	public static class FragmentExtensions {
		public static T FindViewById<T> (this global::Android.Support.V4.App.Fragment fragment, int id, ref T field)
			where T : global::Android.Views.View {
			if (fragment.View != null && field == null) {
				field = fragment.View.FindViewById<T> (id);
			}
			
			return field;
		}
	}
}

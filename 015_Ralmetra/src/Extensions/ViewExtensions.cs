using View = global::Android.Views.View;

namespace Ralmetra.Extensions
{
	/// <summary>
	/// The view lookups of the older app's fragments and dialogs, as ActivityExtensions does for activities.
	/// </summary>
	public static class ViewExtensions
	{
		/// <summary>
		/// Looks the view up in the given view only once; later calls return the cached field.
		/// </summary>
		public static T FindById<T>(this View view, int id, ref T field)
			where T : View
		{
			if (field == null)
			{
				field = view.FindViewById<T>(id);
			}

			return field;
		}

		/// <summary>
		/// Enables or disables the group and every view below it, so a hidden bar takes no touches.
		/// </summary>
		public static void SetParentAndChildrenEnabled(this global::Android.Views.ViewGroup group, bool enabled)
		{
			group.Enabled = enabled;
			for (var i = 0; i < group.ChildCount; i++)
			{
				var child = group.GetChildAt(i);
				if (child is global::Android.Views.ViewGroup childGroup)
					childGroup.SetParentAndChildrenEnabled(enabled);
				else
					child.Enabled = enabled;
			}
		}
	}
}

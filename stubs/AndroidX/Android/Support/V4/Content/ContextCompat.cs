// Stand-in for the Support Library's Android.Support.V4.Content.ContextCompat: AndroidX's ContextCompat under its
// older name, with the colour and permission look-ups the older app makes.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
	public class ContextCompat : AndroidX.Core.Content.ContextCompat
	{
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
	}
}

// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.ContextCompat: hands on to the context.
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
	public partial class ContextCompat : Java.Lang.Object
	{
		public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);

		public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
	}
}

// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.ContextCompat: a drawable resource is the
// image the host registered for it (null when it has none here); a foreground service start goes to the
// context.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
	public partial class ContextCompat : Java.Lang.Object
	{
		public static Drawable GetDrawable(Context context, int id)
		{
			var bitmap = BitmapFactory.DecodeResource(context.Resources, id);
			return bitmap == null ? null : new BitmapDrawable(bitmap);
		}

		public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
	}
}

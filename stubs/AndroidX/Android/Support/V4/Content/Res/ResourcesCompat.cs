// Stand-in for the Support Library's Android.Support.V4.Content.Res.ResourcesCompat: AndroidX's ResourcesCompat
// under its older name; drawables and colours by id, through the resources (the theme is not applied).
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content.Res
{
	public class ResourcesCompat : AndroidX.Core.Content.Resources.ResourcesCompat
	{
		public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme) => res.GetDrawable(id, theme);

		public static int GetColor(Resources res, int id, Resources.Theme theme) => res.GetColor(id, theme);
	}
}

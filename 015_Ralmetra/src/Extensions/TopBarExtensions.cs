using ViewGroup = global::Android.Views.ViewGroup;

namespace Ralmetra.Extensions
{
	/// <summary>
	/// The top bars' look, for the fragments and screens that lay their bars out themselves.
	/// </summary>
	public static class TopBarExtensions
	{
		/// <summary>
		/// Tiles the top-bar pattern across the view's background, as the screens' own top bars have it.
		/// </summary>
		public static void SetTopBarBackground(this ViewGroup topBar)
		{
			var resources = topBar.Resources;
			var pattern = global::Android.Graphics.BitmapFactory.DecodeResource(resources, Resource.Drawable.pattern_topbar);
			topBar.Background = new global::Android.Graphics.Drawables.BitmapDrawable(resources, pattern)
			{
				TileModeX = global::Android.Graphics.Shader.TileMode.Repeat,
				TileModeY = global::Android.Graphics.Shader.TileMode.Mirror
			};
		}
	}
}

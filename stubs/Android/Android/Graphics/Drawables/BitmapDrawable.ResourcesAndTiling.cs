// Stand-in for Mono.Android's Android.Graphics.Drawables.BitmapDrawable: the resources-taking
// constructor and the tiling of the bitmap across the drawable's bounds (kept, not drawn tiled).
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
	public partial class BitmapDrawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap) : this(bitmap) { }

		public Shader.TileMode? TileModeX { get; set; }

		public Shader.TileMode? TileModeY { get; set; }
	}
}

// Stand-in for Mono.Android's Android.Graphics.Drawables.BitmapDrawable: a bitmap as a drawable.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; }
		public Paint Paint { get; } = new Paint();
		public Android.Views.GravityFlags Gravity { get; set; }

		protected override int GetIntrinsicWidth() => Bitmap?.Width ?? -1;
		protected override int GetIntrinsicHeight() => Bitmap?.Height ?? -1;

		public override void Draw(Canvas canvas)
		{
			if (Bitmap != null)
				canvas.DrawBitmap(Bitmap, null, Bounds, Paint);
		}

		public override void SetAlpha(int alpha) => Paint.Alpha = alpha;
		public override int Alpha => Paint.Alpha;
		public override void SetColorFilter(ColorFilter colorFilter) => Paint.SetColorFilter(colorFilter);
		public override int Opacity => (int)Format.Translucent;
	}
}

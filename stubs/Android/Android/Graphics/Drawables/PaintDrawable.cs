// Stand-in for Mono.Android's Android.Graphics.Drawables.PaintDrawable: a colour with rounded corners.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class PaintDrawable : Drawable
	{
		public PaintDrawable() { }
		public PaintDrawable(Color color) { Paint.Color = color; }

		public Paint Paint { get; } = new Paint();
		public float CornerRadius { get; private set; }

		public void SetCornerRadius(float radius) => CornerRadius = radius;

		public override void Draw(Canvas canvas) => canvas.DrawRect(Bounds, Paint);
		public override void SetAlpha(int alpha) => Paint.Alpha = alpha;
		public override int Alpha => Paint.Alpha;
		public override void SetColorFilter(ColorFilter colorFilter) => Paint.SetColorFilter(colorFilter);
		public override int Opacity => Paint.Alpha == 255 ? (int)Format.Opaque : (int)Format.Translucent;
	}
}

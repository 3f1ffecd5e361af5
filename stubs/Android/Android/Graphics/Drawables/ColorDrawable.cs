// Stand-in for Mono.Android's Android.Graphics.Drawables.ColorDrawable: one colour.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; set; }

		public override void Draw(Canvas canvas) => canvas.DrawColor(Color);
		public override void SetAlpha(int alpha) => Color = new Color(Color.R, Color.G, Color.B, alpha & 0xFF);
		public override int Alpha => Color.A;
		public override void SetColorFilter(ColorFilter colorFilter) => KeepColorFilter(colorFilter);
		public override int Opacity => Color.A == 255 ? (int)Format.Opaque : Color.A == 0 ? (int)Format.Transparent : (int)Format.Translucent;
	}
}

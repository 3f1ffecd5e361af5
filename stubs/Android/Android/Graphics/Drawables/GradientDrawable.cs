// Stand-in for Mono.Android's Android.Graphics.Drawables.GradientDrawable: a shape's fill colours,
// gradient, corners, stroke and size.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public partial class GradientDrawable : Drawable
	{
		public GradientDrawable() { }

		public GradientDrawable(Orientation orientation, int[] colors)
		{
			GradientOrientation = orientation;
			Colors = colors;
		}

		public Orientation GradientOrientation { get; private set; } = Orientation.TopBottom;
		public int[] Colors { get; private set; }
		public Color? FillColor { get; private set; }
		public ShapeType Shape { get; private set; } = ShapeType.Rectangle;
		public GradientType GradientType { get; private set; } = GradientType.LinearGradient;
		public float CornerRadius { get; private set; }
		public float[] CornerRadii { get; private set; }
		public float GradientCenterX { get; private set; } = 0.5f;
		public float GradientCenterY { get; private set; } = 0.5f;
		public float GradientRadius { get; private set; }
		public int StrokeWidth { get; private set; }
		public Color StrokeColor { get; private set; }
		public int Width { get; private set; } = -1;
		public int Height { get; private set; } = -1;

		protected override int GetIntrinsicWidth() => Width;
		protected override int GetIntrinsicHeight() => Height;

		public void SetColor(Color argb)
		{
			FillColor = argb;
			Colors = null;
		}

		public void SetColor(int argb) => SetColor(new Color(argb));

		public void SetColors(int[] colors)
		{
			Colors = colors;
			FillColor = null;
		}

		public void SetOrientation(Orientation orientation) => GradientOrientation = orientation;
		public void SetShape(ShapeType shape) => Shape = shape;
		public void SetGradientType(GradientType gradient) => GradientType = gradient;
		public void SetGradientRadius(float gradientRadius) => GradientRadius = gradientRadius;

		public void SetGradientCenter(float x, float y)
		{
			GradientCenterX = x;
			GradientCenterY = y;
		}

		public void SetCornerRadius(float radius)
		{
			CornerRadius = radius;
			CornerRadii = null;
		}

		public void SetCornerRadii(float[] radii) => CornerRadii = radii;

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}

		public void SetSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public override void Draw(Canvas canvas) => canvas.DrawRect(Bounds, new Paint());
		public override void SetAlpha(int alpha) => Alpha = alpha;
		public override void SetColorFilter(ColorFilter colorFilter) => KeepColorFilter(colorFilter);
		public override int Opacity => (int)Format.Translucent;

		public enum Orientation
		{
			TopBottom = 0,
			TrBl = 1,
			RightLeft = 2,
			BrTl = 3,
			BottomTop = 4,
			BlTr = 5,
			LeftRight = 6,
			TlBr = 7,
		}
	}
}

// Stand-in for Mono.Android's Android.Graphics.Paint: keeps its colour, style, text settings, shader
// and filter; text is measured with its typeface through SkiaSharp (an estimate where it has no font file).
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Paint : Java.Lang.Object
	{
		/// <summary>Average glyph width and line metrics of a font we cannot load, per unit of text size.</summary>
		const float EstimatedCharWidth = 0.55f;
		const float EstimatedAscent = -0.93f;
		const float EstimatedDescent = 0.24f;

		public Paint() { TextSize = 12f; }
		public Paint(PaintFlags flags) : this() { Flags = flags; }
		public Paint(Paint paint) : this()
		{
			Flags = paint.Flags;
			Color = paint.Color;
			TextSize = paint.TextSize;
			TextAlign = paint.TextAlign;
			Typeface = paint.Typeface;
			StrokeWidth = paint.StrokeWidth;
		}

		public PaintFlags Flags { get; set; }

		public bool AntiAlias
		{
			get => (Flags & PaintFlags.AntiAlias) != 0;
			set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
		}

		public Color Color { get; set; } = Color.Black;

		public int Alpha
		{
			get => Color.A;
			set => Color = new Color(Color.R, Color.G, Color.B, value & 0xFF);
		}

		public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);

		public float TextSize { get; set; }
		public Align TextAlign { get; set; } = Align.Left;
		public float StrokeWidth { get; set; }
		public Typeface Typeface { get; private set; }
		public Shader Shader { get; private set; }
		public ColorFilter ColorFilter { get; private set; }
		public Style PaintStyle { get; private set; } = Style.Fill;

		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
		public Shader SetShader(Shader shader) => Shader = shader;
		public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
		public void SetStyle(Style style) => PaintStyle = style;

		SKPaint CreateFont() => Typeface?.Skia != null ? new SKPaint { Typeface = Typeface.Skia, TextSize = TextSize } : null;

		public float MeasureText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return 0f;
			using (var font = CreateFont())
				return font != null ? font.MeasureText(text) : text.Length * TextSize * EstimatedCharWidth;
		}

		public float Ascent()
		{
			using (var font = CreateFont())
				return font != null ? font.FontMetrics.Ascent : TextSize * EstimatedAscent;
		}

		public float Descent()
		{
			using (var font = CreateFont())
				return font != null ? font.FontMetrics.Descent : TextSize * EstimatedDescent;
		}

		public FontMetrics GetFontMetrics()
		{
			var metrics = new FontMetrics();
			GetFontMetrics(metrics);
			return metrics;
		}

		public float GetFontMetrics(FontMetrics metrics)
		{
			metrics.Ascent = Ascent();
			metrics.Descent = Descent();
			metrics.Top = metrics.Ascent;
			metrics.Bottom = metrics.Descent;
			return metrics.Descent - metrics.Ascent;
		}

		public enum Align
		{
			Left = 0,
			Center = 1,
			Right = 2,
		}

		public enum Style
		{
			Fill = 0,
			Stroke = 1,
			FillAndStroke = 2,
		}

		public class FontMetrics : Java.Lang.Object
		{
			public float Ascent { get; set; }
			public float Bottom { get; set; }
			public float Descent { get; set; }
			public float Leading { get; set; }
			public float Top { get; set; }
		}
	}
}

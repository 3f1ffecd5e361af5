// Stand-in for Mono.Android's Android.Text.Layout: text broken into lines of a given width.
using Android.Graphics;

namespace Android.Text
{
	public abstract partial class Layout : Java.Lang.Object
	{
		protected Layout(string text, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd)
		{
			Text = text ?? string.Empty;
			Paint = paint;
			Width = width;
			_alignment = align;
			SpacingMultiplier = spacingMult;
			SpacingAdd = spacingAdd;
		}

		public string Text { get; }
		public TextPaint Paint { get; }
		public int Width { get; }
		readonly Alignment _alignment;
		public Alignment GetAlignment() => _alignment;
		public float SpacingMultiplier { get; }
		public float SpacingAdd { get; }

		public abstract int LineCount { get; }
		public abstract int Height { get; }
		public abstract string GetLineText(int line);

		/// <summary>Draws the lines (a canvas here draws nothing).</summary>
		public void Draw(Canvas canvas)
		{
			var lineHeight = Paint.Descent() - Paint.Ascent();
			for (var i = 0; i < LineCount; i++)
			{
				var line = GetLineText(i);
				var x = _alignment == Alignment.AlignCenter ? (Width - Paint.MeasureText(line)) / 2
					: _alignment == Alignment.AlignOpposite ? Width - Paint.MeasureText(line) : 0;
				canvas.DrawText(line, x, i * lineHeight * SpacingMultiplier - Paint.Ascent(), Paint);
			}
		}

		public enum Alignment
		{
			AlignNormal = 0,
			AlignOpposite = 1,
			AlignCenter = 2,
		}
	}
}

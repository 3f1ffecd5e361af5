// Stand-in for Mono.Android's Android.Text.TextPaint: a paint for text.
using Android.Graphics;

namespace Android.Text
{
	public partial class TextPaint : Paint
	{
		public TextPaint() { }
		public TextPaint(PaintFlags flags) : base(flags) { }
		public TextPaint(Paint p) : base(p) { }
	}
}

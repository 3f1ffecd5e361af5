// Stand-in for Mono.Android's Android.Graphics.Rect: an int rectangle.
namespace Android.Graphics
{
	public sealed partial class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
		public Rect(Rect r) { Set(r.Left, r.Top, r.Right, r.Bottom); }

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		public int CenterX() => (Left + Right) / 2;
		public int CenterY() => (Top + Bottom) / 2;
		public bool IsEmpty => Left >= Right || Top >= Bottom;

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public void Set(Rect src) => Set(src.Left, src.Top, src.Right, src.Bottom);

		public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

		public bool Contains(Rect r) => Left < Right && Top < Bottom && Left <= r.Left && Top <= r.Top && Right >= r.Right && Bottom >= r.Bottom;

		public void Offset(int dx, int dy) => Set(Left + dx, Top + dy, Right + dx, Bottom + dy);

		public override bool Equals(object obj) =>
			obj is Rect r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;

		public override int GetHashCode() => ((Left * 31 + Top) * 31 + Right) * 31 + Bottom;

		public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
	}
}

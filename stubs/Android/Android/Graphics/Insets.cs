// Stand-in for Mono.Android's Android.Graphics.Insets: four edge sizes.
namespace Android.Graphics
{
	public sealed partial class Insets : Java.Lang.Object
	{
		Insets(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; }
		public int Top { get; }
		public int Right { get; }
		public int Bottom { get; }

		public static Insets Of(int left, int top, int right, int bottom) => new Insets(left, top, right, bottom);
	}
}

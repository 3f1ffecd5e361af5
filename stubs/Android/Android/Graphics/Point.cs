// Stand-in for Mono.Android's Android.Graphics.Point: two ints.
namespace Android.Graphics
{
	public partial class Point : Java.Lang.Object
	{
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }

		public int X { get; set; }
		public int Y { get; set; }

		public void Set(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}

// Stand-in for Mono.Android's Java.Lang.Math (the older app's members): Java's int and float arithmetic
// (Round of a float rounds half up to an int, as Java's Math.round).
namespace Java.Lang
{
	public sealed partial class Math
	{
		public static int Abs(int a) => a < 0 ? -a : a;

		public static int Max(int a, int b) => a >= b ? a : b;

		public static int Min(int a, int b) => a <= b ? a : b;

		public static int Round(float a) => float.IsNaN(a) ? 0 : (int)System.Math.Floor(a + 0.5f);
	}
}

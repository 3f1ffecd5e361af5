// Part of the Mono.Android stand-in: Java.Lang.Object's conversions from an int and to an int
// array, as reflection calls pass and return them.
namespace Java.Lang
{
	public partial class Object
	{
		public static implicit operator Object(int value) => new Integer(value);

		public static explicit operator int[](Object value) => (int[])JavaConvert.FromJava(value, typeof(int[]));
	}
}

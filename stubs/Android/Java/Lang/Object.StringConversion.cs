// Stand-in for Mono.Android's Java.Lang.Object (the older app's members): a string becomes a Java string where an
// object is wanted (a view's tag), and back.
namespace Java.Lang
{
	public partial class Object
	{
		public static implicit operator Object(string value) => value == null ? null : new String(value);

		public static explicit operator string(Object value) => value?.ToString();
	}
}

// Part of the Mono.Android stand-in for Java.Lang.Object: the conversion to a bool, as a reflection call returns it.
namespace Java.Lang
{
	public partial class Object
	{
		public static explicit operator bool(Object value) => (bool)JavaConvert.FromJava(value, typeof(bool));
	}
}

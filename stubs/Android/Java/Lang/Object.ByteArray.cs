// Part of the Mono.Android stand-in: Java.Lang.Object's conversion to a byte array (an SMS PDU that a
// broadcast's extras carry).
namespace Java.Lang
{
	public partial class Object
	{
		public static explicit operator byte[](Object value) => (byte[])JavaConvert.FromJava(value, typeof(byte[]));
	}
}

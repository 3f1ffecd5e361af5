// Stand-in for Mono.Android's Java.Lang.Reflect.Field (the older app's members): an int field read and written.
namespace Java.Lang.Reflect
{
	public sealed partial class Field
	{
		public int GetInt(Java.Lang.Object receiver) => (int)JavaConvert.FromJava(Get(receiver), typeof(int));

		public void SetInt(Java.Lang.Object receiver, int value) => Set(receiver, new Java.Lang.Integer(value));
	}
}

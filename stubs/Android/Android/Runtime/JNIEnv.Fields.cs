// Stand-in for Mono.Android's Android.Runtime.JNIEnv (the older app's members): a field of a class found by its Java
// name (as Java.Lang.Reflect.Field finds it; zero when the class has none) and its object value.
using System;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		public static IntPtr GetFieldID(IntPtr jclass, string name, string sig)
		{
			var field = Java.Lang.Reflect.Field.Find(TypeOf(jclass), name);
			return field == null ? IntPtr.Zero : Keep(field);
		}

		public static IntPtr GetObjectField(IntPtr jobject, IntPtr jfieldID) =>
			jfieldID == IntPtr.Zero ? IntPtr.Zero : HandleOf(((Java.Lang.Reflect.Field)ObjectOf(jfieldID)).Get((Java.Lang.Object)ObjectOf(jobject)));
	}
}

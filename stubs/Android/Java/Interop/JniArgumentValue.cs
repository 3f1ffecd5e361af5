// Stand-in for Java.Interop's JniArgumentValue: one argument of a JNI call (a primitive or an object
// handle), an unmanaged value as the generated bindings put them on the stack.
using System;
using Android.Runtime;

namespace Java.Interop
{
	public readonly struct JniArgumentValue
	{
		enum Kind : byte { Boolean, Int, Long, Float, Double, Handle }

		readonly Kind _kind;
		readonly long _integral;
		readonly double _floating;

		public JniArgumentValue(bool value) { _kind = Kind.Boolean; _integral = value ? 1 : 0; _floating = 0; }
		public JniArgumentValue(int value) { _kind = Kind.Int; _integral = value; _floating = 0; }
		public JniArgumentValue(long value) { _kind = Kind.Long; _integral = value; _floating = 0; }
		public JniArgumentValue(float value) { _kind = Kind.Float; _integral = 0; _floating = value; }
		public JniArgumentValue(double value) { _kind = Kind.Double; _integral = 0; _floating = value; }
		public JniArgumentValue(IntPtr handle) { _kind = Kind.Handle; _integral = handle.ToInt64(); _floating = 0; }

		/// <summary>The same argument as the JValue that JNIEnv's calls take.</summary>
		internal JValue ToJValue() => _kind switch
		{
			Kind.Boolean => new JValue(_integral != 0),
			Kind.Int => new JValue((int)_integral),
			Kind.Long => new JValue(_integral),
			Kind.Float => new JValue((float)_floating),
			Kind.Double => new JValue(_floating),
			_ => new JValue(new IntPtr(_integral)),
		};
	}
}

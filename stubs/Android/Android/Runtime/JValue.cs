// Stand-in for Mono.Android's Android.Runtime.JValue: an argument of a JNI call (a primitive or
// an object handle).
using System;

namespace Android.Runtime
{
	public partial struct JValue
	{
		internal readonly object Value;

		public JValue(bool value) { Value = value; }
		public JValue(sbyte value) { Value = value; }
		public JValue(char value) { Value = value; }
		public JValue(short value) { Value = value; }
		public JValue(int value) { Value = value; }
		public JValue(long value) { Value = value; }
		public JValue(float value) { Value = value; }
		public JValue(double value) { Value = value; }
		public JValue(IntPtr handle) { Value = handle; }
		public JValue(IJavaObject value) { Value = value?.Handle ?? IntPtr.Zero; }
	}
}

// Stand-in for Java.Interop's JniObjectReference: a reference to a Java object, here the handle of the
// stand-in object that JNIEnv keeps for it.
using System;

namespace Java.Interop
{
	public readonly struct JniObjectReference
	{
		public JniObjectReference(IntPtr handle) { Handle = handle; }

		public IntPtr Handle { get; }
	}
}

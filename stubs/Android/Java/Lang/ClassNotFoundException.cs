// Stand-in for Mono.Android's Java.Lang.ClassNotFoundException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class ClassNotFoundException : ReflectiveOperationException
	{
		public ClassNotFoundException() { }
		public ClassNotFoundException(string message) : base(message) { }
		public ClassNotFoundException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

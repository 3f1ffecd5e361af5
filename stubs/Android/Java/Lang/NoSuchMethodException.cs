// Stand-in for Mono.Android's Java.Lang.NoSuchMethodException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class NoSuchMethodException : ReflectiveOperationException
	{
		public NoSuchMethodException() { }
		public NoSuchMethodException(string message) : base(message) { }
		public NoSuchMethodException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

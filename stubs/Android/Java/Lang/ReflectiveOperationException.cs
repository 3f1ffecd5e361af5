// Stand-in for Mono.Android's Java.Lang.ReflectiveOperationException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class ReflectiveOperationException : Exception
	{
		public ReflectiveOperationException() { }
		public ReflectiveOperationException(string message) : base(message) { }
		public ReflectiveOperationException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

// Stand-in for Mono.Android's Java.Lang.NoSuchFieldException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class NoSuchFieldException : ReflectiveOperationException
	{
		public NoSuchFieldException() { }
		public NoSuchFieldException(string message) : base(message) { }
		public NoSuchFieldException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

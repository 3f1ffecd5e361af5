// Stand-in for Mono.Android's Java.Lang.IndexOutOfBoundsException.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class IndexOutOfBoundsException : RuntimeException
	{
		public IndexOutOfBoundsException() { }
		public IndexOutOfBoundsException(string message) : base(message) { }
		public IndexOutOfBoundsException(string message, System.Exception cause) : base(message, cause) { }
		public IndexOutOfBoundsException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

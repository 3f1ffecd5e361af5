// Stand-in for Mono.Android's Java.IO.InterruptedIOException.
using System;
using Android.Runtime;

namespace Java.IO
{
	public partial class InterruptedIOException : IOException
	{
		public InterruptedIOException() { }
		public InterruptedIOException(string message) : base(message) { }
		public InterruptedIOException(string message, System.Exception cause) : base(message, cause) { }
		public InterruptedIOException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

// Stand-in for Mono.Android's Java.Net.SocketTimeoutException.
using System;
using Android.Runtime;

namespace Java.Net
{
	public partial class SocketTimeoutException : Java.IO.InterruptedIOException
	{
		public SocketTimeoutException() { }
		public SocketTimeoutException(string message) : base(message) { }
		public SocketTimeoutException(string message, System.Exception cause) : base(message, cause) { }
		public SocketTimeoutException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

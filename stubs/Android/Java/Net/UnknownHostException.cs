// Stand-in for Mono.Android's Java.Net.UnknownHostException.
using System;
using Android.Runtime;

namespace Java.Net
{
	public partial class UnknownHostException : Java.IO.IOException
	{
		public UnknownHostException() { }
		public UnknownHostException(string message) : base(message) { }
		public UnknownHostException(string message, System.Exception cause) : base(message, cause) { }
		public UnknownHostException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

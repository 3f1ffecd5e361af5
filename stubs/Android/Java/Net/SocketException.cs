// Stand-in for Mono.Android's Java.Net.SocketException.
using System;
using Android.Runtime;

namespace Java.Net
{
	public partial class SocketException : Java.IO.IOException
	{
		public SocketException() { }
		public SocketException(string message) : base(message) { }
		public SocketException(string message, System.Exception cause) : base(message, cause) { }
		public SocketException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

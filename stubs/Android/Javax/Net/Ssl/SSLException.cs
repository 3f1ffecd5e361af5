// Stand-in for Mono.Android's Javax.Net.Ssl.SSLException.
using System;
using Android.Runtime;

namespace Javax.Net.Ssl
{
	public partial class SSLException : Java.IO.IOException
	{
		public SSLException(string message) : base(message) { }
		public SSLException(string message, System.Exception cause) : base(message, cause) { }
		public SSLException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

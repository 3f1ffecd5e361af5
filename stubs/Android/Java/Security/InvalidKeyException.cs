// Stand-in for Mono.Android's Java.Security.InvalidKeyException.
using System;
using Android.Runtime;

namespace Java.Security
{
	public partial class InvalidKeyException : GeneralSecurityException
	{
		public InvalidKeyException() { }
		public InvalidKeyException(string message) : base(message) { }
		public InvalidKeyException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

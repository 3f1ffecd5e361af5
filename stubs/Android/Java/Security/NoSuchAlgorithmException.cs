// Stand-in for Mono.Android's Java.Security.NoSuchAlgorithmException.
using System;
using Android.Runtime;

namespace Java.Security
{
	public partial class NoSuchAlgorithmException : GeneralSecurityException
	{
		public NoSuchAlgorithmException() { }
		public NoSuchAlgorithmException(string message) : base(message) { }
		public NoSuchAlgorithmException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

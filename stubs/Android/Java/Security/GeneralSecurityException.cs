// Stand-in for Mono.Android's Java.Security.GeneralSecurityException.
using System;
using Android.Runtime;

namespace Java.Security
{
	public partial class GeneralSecurityException : Java.Lang.Exception
	{
		public GeneralSecurityException() { }
		public GeneralSecurityException(string message) : base(message) { }
		public GeneralSecurityException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

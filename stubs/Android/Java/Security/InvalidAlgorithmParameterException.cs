// Stand-in for Mono.Android's Java.Security.InvalidAlgorithmParameterException.
using System;
using Android.Runtime;

namespace Java.Security
{
	public partial class InvalidAlgorithmParameterException : GeneralSecurityException
	{
		public InvalidAlgorithmParameterException() { }
		public InvalidAlgorithmParameterException(string message) : base(message) { }
		public InvalidAlgorithmParameterException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

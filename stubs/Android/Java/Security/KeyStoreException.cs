// Stand-in for Mono.Android's Java.Security.KeyStoreException.
using System;
using Android.Runtime;

namespace Java.Security
{
	public partial class KeyStoreException : GeneralSecurityException
	{
		public KeyStoreException() { }
		public KeyStoreException(string message) : base(message) { }
		public KeyStoreException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

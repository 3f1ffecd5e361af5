// Stand-in for Mono.Android's Java.IO.IOException.
using System;
using Android.Runtime;

namespace Java.IO
{
	public partial class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
		public IOException(string message, System.Exception cause) : base(message, cause) { }
		public IOException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

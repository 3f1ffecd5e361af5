// Stand-in for Mono.Android's Java.IO.FileNotFoundException.
using System;
using Android.Runtime;

namespace Java.IO
{
	public partial class FileNotFoundException : IOException
	{
		public FileNotFoundException() { }
		public FileNotFoundException(string message) : base(message) { }
		public FileNotFoundException(string message, System.Exception cause) : base(message, cause) { }
		public FileNotFoundException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}
}

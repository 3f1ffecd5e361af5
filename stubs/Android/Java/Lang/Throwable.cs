// Stand-in for Mono.Android's Java.Lang.Throwable: a .NET exception, as in the binding.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Throwable : System.Exception, IJavaObject
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception cause) : base(message, cause) { }
		public Throwable(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

		public IntPtr Handle { get; }

		public virtual string LocalizedMessage => Message;

		public void Dispose() { }
	}
}

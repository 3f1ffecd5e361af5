// Stand-in for Mono.Android's Android.Runtime.RaiseThrowableEventArgs.
using System;

namespace Android.Runtime
{
	public partial class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }

		public Exception Exception { get; }
		public bool Handled { get; set; }
	}
}

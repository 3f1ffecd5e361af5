// Stand-in for Mono.Android's Java.Lang (no Android runtime here): plain .NET objects that keep
// their state; a handle is a number given out per object.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IDisposable
	{
		static long _lastHandle;

		public Object()
		{
			Handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref _lastHandle)) : handle;
		}

		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

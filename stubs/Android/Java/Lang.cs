// Stand-in for Mono.Android's Java.Lang (no Android runtime here): plain .NET objects that keep
// their state; a handle is a number given out per object, by which JNIEnv finds the object again.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IDisposable
	{
		static long _lastHandle;
		static readonly ConcurrentDictionary<IntPtr, WeakReference<Object>> Peers = new ConcurrentDictionary<IntPtr, WeakReference<Object>>();

		public Object()
		{
			Handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
			Peers[Handle] = new WeakReference<Object>(this);
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref _lastHandle)) : handle;
			Peers.TryAdd(Handle, new WeakReference<Object>(this));
		}

		public IntPtr Handle { get; private set; }

		public Class Class => Class.FromType(GetType());

		/// <summary>The object a handle stands for, or null (Mono.Android's Object.GetObject).</summary>
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
			=> handle != IntPtr.Zero && Peers.TryGetValue(handle, out var reference) && reference.TryGetTarget(out var target) ? target as T : null;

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

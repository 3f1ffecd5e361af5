// Stand-in for Mono.Android's Java.Lang.Object (continued): the peer members of the generated bindings
// (the Java class behind a type, the handle a constructor sets) and the callback form of GetObject.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	public partial class Object : IJavaPeerable
	{
		static readonly JniPeerMembers _objectMembers = new XAPeerMembers("java/lang/Object", typeof(Object));

		public virtual JniPeerMembers JniPeerMembers => _objectMembers;

		protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

		protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

		/// <summary>The object now stands for the Java object of this handle.</summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			Peers.TryRemove(Handle, out _);
			Handle = value;
			Peers[Handle] = new WeakReference<Object>(this);
		}

		/// <summary>The object a handle that Java passed to a callback stands for.</summary>
		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
			=> GetObject<T>(handle, transfer);
	}
}

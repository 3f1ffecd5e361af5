/*
 * Wraps a Java snap helper subclass so managed code can construct it with an int, and optionally a
 * snap listener. Each constructor packs its arguments into a stack-allocated JNI argument array.
 * It then creates the Java object through this type's own _members descriptor, takes ownership of
 * the returned local reference and finishes construction. class_ref, JniPeerMembers and the
 * threshold properties read that same per-type descriptor, so they resolve this Java class rather
 * than the base GravitySnapHelper's.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Github.Lordavel.Gravitysnaphelper {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.lordavel.gravitysnaphelper']/class[@name='GravityPagerSnapHelper']"
	[global::System.Obsolete ("This class is obsoleted in this android platform")]
	[global::Android.Runtime.Register ("com/github/lordavel/gravitysnaphelper/GravityPagerSnapHelper", DoNotGenerateAcw=true)]
	public class GravityPagerSnapHelper : global::Com.Github.Lordavel.Gravitysnaphelper.GravitySnapHelper {
		/// <summary>
		/// new hides the base class_ref, so this type reports its own Java class handle rather than
		/// GravitySnapHelper's.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/lordavel/gravitysnaphelper/GravityPagerSnapHelper", typeof (GravityPagerSnapHelper));

		/// <summary>
		/// Wraps an existing Java reference; transfer decides whether this peer takes ownership of
		/// that handle.
		/// </summary>
		protected GravityPagerSnapHelper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "(I)V", "")]
		public unsafe GravityPagerSnapHelper (int p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// The argument array lives on the stack only for this call and holds exactly the one
			// int that signature (I)V expects.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (p0);
			var __ret = _members.InstanceMethods.StartCreateInstance ("(I)V", ((object) this).GetType (), __args);
			SetHandle (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(I)V", this, __args);
		}

		[Register (".ctor", "(ILcom/github/lordavel/gravitysnaphelper/GravitySnapHelper$SnapListener;)V", "")]
		public unsafe GravityPagerSnapHelper (int p0, global::Com.Github.Lordavel.Gravitysnaphelper.GravitySnapHelper.ISnapListener? p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0);
			// A null listener is passed as a null Java reference; otherwise the listener must be a
			// Java.Lang.Object, or this cast throws InvalidCastException.
			__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			var __ret = _members.InstanceMethods.StartCreateInstance ("(ILcom/github/lordavel/gravitysnaphelper/GravitySnapHelper$SnapListener;)V", ((object) this).GetType (), __args);
			SetHandle (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(ILcom/github/lordavel/gravitysnaphelper/GravitySnapHelper$SnapListener;)V", this, __args);
			// Keeps p1 reachable until construction finishes, so the handle copied into __args
			// stays valid while Java reads it.
			global::System.GC.KeepAlive (p1);
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

	}
}

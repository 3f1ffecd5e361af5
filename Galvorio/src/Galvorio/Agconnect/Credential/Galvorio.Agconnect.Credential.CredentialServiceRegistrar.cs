/*
 * Binds a Java class that implements the service-registrar interface. C# can call its initialize
 * and getServices methods, and Java can call back into managed overrides of them. Calls from C#
 * pass the Context as a raw JNI handle and dispatch virtually through _members. Calls from Java
 * land in the static n_ methods, which look up the managed peer and argument objects and then
 * invoke the virtual members. getServices hands its Java list back as a managed IList of
 * AgcService.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Agconnect.Credential {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='CredentialServiceRegistrar']"
	[Register ("com/galvorio/agconnect/credential/CredentialServiceRegistrar", DoNotGenerateAcw=true)]
	public class CredentialServiceRegistrar : global::Java.Lang.Object, global::Galvorio.Agconnect.Core.IServiceRegistrar {
		/// <summary>
		/// Wraps an existing Java object; transfer decides whether this peer takes over the given
		/// reference.
		/// </summary>
		protected CredentialServiceRegistrar (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
	{
	}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='CredentialServiceRegistrar']/constructor[@name='CredentialServiceRegistrar' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe CredentialServiceRegistrar () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns early when Java created the object first and is only attaching this managed
			// peer.
			if (Handle != IntPtr.Zero)
				return;

			// GetType() lets a managed subclass get its own Java class, so Java calls to
			// initialize or getServices can reach the subclass's overrides.
			global::Java.Interop.JniObjectReference activationRef = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			// The peer takes ownership of the new local reference.
			SetHandle (activationRef.Handle, JniHandleOwnership.TransferLocalRef);
			// Finishes construction after the handle is attached, so callbacks during the Java
			// constructor can find this peer.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Callback for getServices, cached so the delegate is built once and stays reachable while
		/// Java holds it.
		/// </summary>
		static Delegate cb_getServices_Landroid_content_Context_;

		/// <summary>
		/// Named in the Register attribute on GetServices; it is used when a managed subclass
		/// overrides that method.
		/// </summary>
		static Delegate GetGetServices_Landroid_content_Context_Handler ()
		{
			if (cb_getServices_Landroid_content_Context_ == null)
				cb_getServices_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_GetServices_Landroid_content_Context_));
			return cb_getServices_Landroid_content_Context_;
		}

		/// <summary>
		/// Java's way into GetServices: it resolves the managed peer and the Context, calls the
		/// virtual method, and returns the list as a JNI reference.
		/// </summary>
		static IntPtr n_GetServices_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// DoNotTransfer because both incoming references belong to the JNI caller.
			var __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Credential.CredentialServiceRegistrar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Turns the returned IList into a local Java list reference for the caller.
			return global::Android.Runtime.JavaList<global::Galvorio.Agconnect.Core.AgcService>.ToLocalJniHandle (__this.GetServices (p0));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='CredentialServiceRegistrar']/method[@name='getServices' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("getServices", "(Landroid/content/Context;)Ljava/util/List;", "GetGetServices_Landroid_content_Context_Handler")]
		public virtual unsafe global::System.Collections.Generic.IList<global::Galvorio.Agconnect.Core.AgcService> GetServices (global::Android.Content.Context p0)
		{
			try {
				var __args = stackalloc JniArgumentValue [1];
				// A null Context becomes a null JNI reference, so null is passed on to Java rather
				// than rejected here.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Virtual dispatch, so a Java subclass's getServices runs when one exists.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("getServices.(Landroid/content/Context;)Ljava/util/List;", this, __args);
				// Wraps the returned Java list as an IList; TransferLocalRef gives the wrapper
				// ownership of the reference.
				return global::Android.Runtime.JavaList<global::Galvorio.Agconnect.Core.AgcService>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the Context peer reachable until the Java call ends, so a collection
				// cannot release its handle mid-call.
				global::System.GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Callback for initialize, cached the same way as the getServices callback.
		/// </summary>
		static Delegate cb_initialize_Landroid_content_Context_;

		/// <summary>
		/// Named in the Register attribute on Initialize.
		/// </summary>
		static Delegate GetInitialize_Landroid_content_Context_Handler ()
		{
			if (cb_initialize_Landroid_content_Context_ == null)
				cb_initialize_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_Initialize_Landroid_content_Context_));
			return cb_initialize_Landroid_content_Context_;
		}

		/// <summary>
		/// Java's way into Initialize: it resolves the peer and the Context, then calls the virtual
		/// method, which returns nothing.
		/// </summary>
		static void n_Initialize_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Credential.CredentialServiceRegistrar> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Initialize (p0);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='CredentialServiceRegistrar']/method[@name='initialize' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register ("initialize", "(Landroid/content/Context;)V", "GetInitialize_Landroid_content_Context_Handler")]
		public virtual unsafe void Initialize (global::Android.Content.Context p0)
		{
			try {
				var __args = stackalloc JniArgumentValue [1];
				// A null Context is passed to Java as a null reference.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Void virtual call, so any Java-side override of initialize runs.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("initialize.(Landroid/content/Context;)V", this, __args);
			} finally {
				// Holds the Context peer alive for the duration of the Java call.
				global::System.GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Raw JNI class handle, read from the member table.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Member table for this class; both the calls into Java and the constructor resolve
		/// through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/agconnect/credential/CredentialServiceRegistrar", typeof (CredentialServiceRegistrar));

		/// <summary>
		/// Points the base class at this type's member table.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA5393:Do not use unsafe DLL import search path", Justification = "Type is not public API.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Java class handle for this binding level, from the same table.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA5393:Do not use unsafe DLL import search path", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Not implemented in Mono.Android")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed type paired with ThresholdClass.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA5393:Do not use unsafe DLL import search path", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Not implemented in Mono.Android")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

	}
}

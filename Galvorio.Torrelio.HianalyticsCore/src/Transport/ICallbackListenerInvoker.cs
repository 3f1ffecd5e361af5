/*
 * Wraps a Java object that implements CallbackListener so managed code can call it through JNI.
 * The constructor checks the handle against the interface class and keeps a global reference to
 * the object's own class. OnFailure and OnSuccess look up their method IDs on that class the first
 * time they run and then call through JNI. The static n_ methods go the other way: Java calls them
 * with a native handle, and they find the managed listener and forward the call. Dispose releases
 * the class reference.
 */
using System;

using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Core.Transport {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='CallbackListener']"
	[Register ("com/galvorio/torrelio/analytics/core/transport/CallbackListener", "", "Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListenerInvoker")]
	internal partial interface ICallbackListener : IJavaObject {
	}

	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/core/transport/CallbackListener", DoNotGenerateAcw=true)]
	internal class ICallbackListenerInvoker : Java.Lang.Object, ICallbackListener {

		/// <summary>
		/// Describes the Java interface type; java_class_ref exposes its class handle, which
		/// Validate tests against.
		/// </summary>
		static readonly Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/core/transport/CallbackListener", typeof (ICallbackListenerInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override Java.Interop.JniPeerMembers JniPeerMembers {
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the concrete Java class of the wrapped object, not the interface. It
		/// is set in the constructor, used by ThresholdClass and the method-ID lookups, and
		/// released in Dispose.
		/// </summary>
		IntPtr class_ref;
		public static new ICallbackListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ICallbackListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor. A handle whose object does not implement the interface
		/// throws an InvalidCastException naming both types, and no wrapper is created.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.galvorio.torrelio.analytics.core.transport.CallbackListener"));
			return handle;
		}

		/// <summary>
		/// Setting class_ref to zero after deleting it means a second Dispose skips the delete
		/// instead of freeing the same global reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ICallbackListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference is promoted to a global one so it stays valid after this
			// JNI frame, then the local one is deleted.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onFailure_I;
#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI-callable delegate for n_OnFailure_I on first request and caches it in the
		/// static field for every later request.
		/// </summary>
		static Delegate GetOnFailure_IHandler ()
		{
			if (cb_onFailure_I == null)
				cb_onFailure_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_OnFailure_I);
			return cb_onFailure_I;
		}

		/// <summary>
		/// Called when Java invokes onFailure. It resolves the managed object behind native__this
		/// without taking ownership of the handle and passes the int through unchanged.
		/// </summary>
		static void n_OnFailure_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Java.Lang.Object.GetObject<ICallbackListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnFailure (p0);
		}
#pragma warning restore 0169

		IntPtr id_onFailure_I;
		public unsafe void OnFailure (int p0)
		{
			// The method ID is cached per instance rather than statically, because class_ref is
			// the concrete class of each wrapped object and can differ between instances.
			if (id_onFailure_I == IntPtr.Zero)
				id_onFailure_I = JNIEnv.GetMethodID (class_ref, "onFailure", "(I)V");
			// The single argument travels as a one-element JValue array allocated on the stack.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (Handle, id_onFailure_I, __args);
		}

		static Delegate cb_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_;
#pragma warning disable 0169
		static Delegate GetOnSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_Handler ()
		{
			if (cb_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_ == null)
				cb_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_);
			return cb_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_;
		}

		static void n_OnSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// Both the listener and the Response argument are resolved with DoNotTransfer, so
			// neither handle is taken over or freed here.
			global::Java.Lang.Object.GetObject<ICallbackListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnSuccess (global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response> (native_p0, JniHandleOwnership.DoNotTransfer));
		}
#pragma warning restore 0169

		IntPtr id_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_;
		public unsafe void OnSuccess (global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response p0)
		{
			if (id_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_ == IntPtr.Zero)
				id_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_ = JNIEnv.GetMethodID (class_ref, "onSuccess", "(Lcom/galvorio/torrelio/analytics/core/transport/net/Response;)V");
			JValue* __args = stackalloc JValue [1];
			// A null Response is sent to Java as a null reference (IntPtr.Zero) instead of reading
			// a Handle from null.
			__args [0] = new JValue ((p0 == null) ? IntPtr.Zero : p0.Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_, __args);
		}

	}

}

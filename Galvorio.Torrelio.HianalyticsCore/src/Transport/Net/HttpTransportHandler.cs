/*
 * Exposes a Java HTTP transport handler to managed code through JNI and lets managed subclasses
 * receive the calls that Java makes on it. Each Java method has two halves. A public virtual
 * method turns its managed arguments into JNI values and invokes the Java method through the
 * shared static `_members`, which looks methods up by "name.signature" keys. A static `n_`
 * callback does the reverse: its delegate is built lazily by the getter that the method's
 * `Register` attribute names, and it rebuilds the managed peer and arguments from raw handles
 * before calling the virtual method.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Core.Transport.Net {
	/// <summary>
	/// Maps this managed type to the Java class of that JNI name; `DoNotGenerateAcw=true` means no
	/// Android callable wrapper is produced for it, because the Java class already exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/core/transport/net/HttpTransportHandler", DoNotGenerateAcw=true)]
	public class HttpTransportHandler : global::Java.Lang.Object, global::Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandler {
		/// <summary>
		/// Resolves the Java class once by its JNI name; every constructor and method call below
		/// goes through it, and it also caches the method IDs that each `__id` string looks up.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/core/transport/net/HttpTransportHandler", typeof (HttpTransportHandler));

		/// <summary>
		/// The raw JNI class handle, the same value that `ThresholdClass` returns.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Returning this type's members makes calls made by the base class resolve against
			// this Java class rather than against a base class.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Together with `ThresholdType`, this lets the runtime tell an instance of exactly
			// this type from a managed subclass when it dispatches virtual calls.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when the runtime wraps a Java object that already exists; `transfer` decides
		/// whether this wrapper takes over the given reference.
		/// </summary>
		protected HttpTransportHandler (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/constructor[@name='HttpTransportHandler' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe HttpTransportHandler () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already set when the runtime activates this peer for an existing Java
			// object, so no second Java object is created in that case.
			if (Handle != IntPtr.Zero)
				return;

			// Passing `GetType()` instead of this class means a managed subclass gets an instance
			// of its own Java type; for a subclass, the object is allocated here and its Java
			// constructor runs in `FinishCreateInstance`.
			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// `SetHandle` runs between the start and finish steps so that any Java callback made
			// during construction already finds this managed peer; with `TransferLocalRef` the
			// wrapper takes over the local reference.
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// The cached callback delegate for `execute()`; `GetExecuteHandler`, which the `Register`
		/// attribute on `Execute()` names, builds it.
		/// </summary>
		static Delegate cb_execute;
#pragma warning disable 0169
		static Delegate GetExecuteHandler ()
		{
			// The delegate is created on first request only. `JNINativeWrapper.CreateDelegate`
			// wraps the static method so that a managed exception is passed back to Java instead
			// of crossing the JNI boundary unhandled.
			if (cb_execute == null)
				cb_execute = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Execute);
			return cb_execute;
		}

		/// <summary>
		/// Java enters here when `execute()` is called on an instance whose managed type overrides
		/// `Execute()`; the Java caller keeps its reference, hence `DoNotTransfer`.
		/// </summary>
		static IntPtr n_Execute (IntPtr jnienv, IntPtr native__this)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed result becomes a new local reference that is handed back to Java; a null
			// result becomes `IntPtr.Zero`, which Java sees as null.
			return JNIEnv.ToLocalJniHandle (__this.Execute ());
		}
#pragma warning restore 0169

		static Delegate cb_execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_;
#pragma warning disable 0169
		/// <summary>
		/// Lazily builds and caches the callback delegate for `execute(CallbackListener)`, in the
		/// same way as `GetExecuteHandler`.
		/// </summary>
		static Delegate GetExecute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_Handler ()
		{
			if (cb_execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_ == null)
				cb_execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_);
			return cb_execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_;
		}

		static void n_Execute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The listener is looked up as a managed `ICallbackListener` without taking ownership,
			// because the Java caller still owns the reference.
			global::Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListener p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Execute (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='execute' and count(parameter)=0]"
		[Register ("execute", "()Lcom/galvorio/torrelio/analytics/core/transport/net/Response;", "GetExecuteHandler")]
		public virtual unsafe global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response Execute ()
		{
			// The local reference that the Java call returns is handed to `GetObject` with
			// `TransferLocalRef`, so the returned managed `Response` owns it; a null Java result
			// gives null.
			return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response> (_members.InstanceMethods.InvokeVirtualObjectMethod ("execute.()Lcom/galvorio/torrelio/analytics/core/transport/net/Response;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='execute' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.core.transport.CallbackListener']]"
		[Register ("execute", "(Lcom/galvorio/torrelio/analytics/core/transport/CallbackListener;)V", "GetExecute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_Handler")]
		public virtual unsafe void Execute (global::Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListener p0)
		{
			// The "name.signature" key selects the one-argument `execute` overload, and `_members`
			// resolves it to a method ID and caches it.
			const string __id = "execute.(Lcom/galvorio/torrelio/analytics/core/transport/CallbackListener;)V";
			try {
				// The argument buffer lives on the stack and is valid only for the duration of
				// this call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener is passed to Java as null. Otherwise the listener must derive
				// from `Java.Lang.Object` to have a handle, and any other implementation makes the
				// cast throw `InvalidCastException`.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps `p0` reachable until the Java call returns, so its handle cannot be
				// released while Java is still using it.
				global::System.GC.KeepAlive (p0);
			}
		}

		static Delegate cb_setHttpHeaders_Ljava_util_Map_;
#pragma warning disable 0169
		static Delegate GetSetHttpHeaders_Ljava_util_Map_Handler ()
		{
			if (cb_setHttpHeaders_Ljava_util_Map_ == null)
				cb_setHttpHeaders_Ljava_util_Map_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetHttpHeaders_Ljava_util_Map_);
			return cb_setHttpHeaders_Ljava_util_Map_;
		}

		static void n_SetHttpHeaders_Ljava_util_Map_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java `Map` is wrapped as a managed string dictionary, and the Java caller keeps
			// ownership of the reference.
			global::System.Collections.Generic.IDictionary<string, string> p0 = Android.Runtime.JavaDictionary<string, string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetHttpHeaders (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='setHttpHeaders' and count(parameter)=1 and parameter[1][@type='java.util.Map']]"
		[Register ("setHttpHeaders", "(Ljava/util/Map;)V", "GetSetHttpHeaders_Ljava_util_Map_Handler")]
		public virtual unsafe void SetHttpHeaders (global::System.Collections.Generic.IDictionary<string, string> p0)
		{
			const string __id = "setHttpHeaders.(Ljava/util/Map;)V";
			// Converts the dictionary to a local reference to a Java `Map`; the `finally` block
			// deletes that reference even if the Java call throws.
			IntPtr native_p0 = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
				// Keeps the dictionary reachable until the Java call has finished.
				global::System.GC.KeepAlive (p0);
			}
		}

		static Delegate cb_setReportData_arrayB;
#pragma warning disable 0169
		static Delegate GetSetReportData_arrayBHandler ()
		{
			if (cb_setReportData_arrayB == null)
				cb_setReportData_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetReportData_arrayB);
			return cb_setReportData_arrayB;
		}

		static void n_SetReportData_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java `byte[]` is read into a managed array before the override runs.
			byte[] p0 = (byte[]) JNIEnv.GetArray (native_p0, JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.SetReportData (p0);
			// Copies the array back after the override, so the Java caller sees any bytes the
			// override changed in place; a null array is skipped.
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='setReportData' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("setReportData", "([B)V", "GetSetReportData_arrayBHandler")]
		public virtual unsafe void SetReportData (byte[] p0)
		{
			const string __id = "setReportData.([B)V";
			// Creates a Java byte array from `p0` for the duration of the call.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				if (p0 != null) {
					// The Java method may modify the array, so its contents are copied back into
					// `p0` before the local reference is deleted; for a null `p0` there is nothing
					// to copy or delete.
					JNIEnv.CopyArray (native_p0, p0);
					JNIEnv.DeleteLocalRef (native_p0);
				}
				global::System.GC.KeepAlive (p0);
			}
		}

		static Delegate cb_setReportData_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetReportData_Ljava_lang_String_Handler ()
		{
			if (cb_setReportData_Ljava_lang_String_ == null)
				cb_setReportData_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetReportData_Ljava_lang_String_);
			return cb_setReportData_Ljava_lang_String_;
		}

		static void n_SetReportData_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the Java string into a managed string without taking ownership of the Java
			// reference.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetReportData (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='setReportData' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setReportData", "(Ljava/lang/String;)V", "GetSetReportData_Ljava_lang_String_Handler")]
		public virtual unsafe void SetReportData (string p0)
		{
			const string __id = "setReportData.(Ljava/lang/String;)V";
			// Creates a local Java string reference from `p0`; the `finally` block always deletes
			// it.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_setSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z;
#pragma warning disable 0169
		static Delegate GetSetSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_ZHandler ()
		{
			if (cb_setSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z == null)
				cb_setSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLZ_V) n_SetSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z);
			return cb_setSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z;
		}

		/// <summary>
		/// Receives the protocols object and the string as handles, and the boolean as a plain JNI
		/// value.
		/// </summary>
		static void n_SetSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, bool p2)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The protocols argument is looked up as its managed wrapper without taking ownership
			// of the reference.
			global::Galvorio.Torrelio.Analytics.Core.Transport.TransportHandlerProtocols p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.TransportHandlerProtocols> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.SetSSLConfig (p0, p1, p2);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='setSSLConfig' and count(parameter)=3 and parameter[1][@type='com.galvorio.torrelio.analytics.core.transport.ITransportHandler.Protocols'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='boolean']]"
		[Register ("setSSLConfig", "(Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;Ljava/lang/String;Z)V", "GetSetSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_ZHandler")]
		public virtual unsafe void SetSSLConfig (global::Galvorio.Torrelio.Analytics.Core.Transport.TransportHandlerProtocols p0, string p1, bool p2)
		{
			const string __id = "setSSLConfig.(Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;Ljava/lang/String;Z)V";
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// A null protocols value is passed to Java as null; otherwise its existing handle
				// is used directly, so no local reference needs to be freed for it.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				// The boolean needs no conversion; it is passed straight through as the third JNI
				// argument.
				__args [2] = new JniArgumentValue (p2);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
				// Only `p0` is kept alive here, because `p1` is copied into `native_p1` and `p2`
				// is a value type.
				global::System.GC.KeepAlive (p0);
			}
		}

		static Delegate cb_setUrls_arrayLjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetUrls_arrayLjava_lang_String_Handler ()
		{
			if (cb_setUrls_arrayLjava_lang_String_ == null)
				cb_setUrls_arrayLjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetUrls_arrayLjava_lang_String_);
			return cb_setUrls_arrayLjava_lang_String_;
		}

		static void n_SetUrls_arrayLjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Transport.Net.HttpTransportHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the Java `String[]` into a managed array before the override runs.
			string[] p0 = (string[]) JNIEnv.GetArray (native_p0, JniHandleOwnership.DoNotTransfer, typeof (string));
			__this.SetUrls (p0);
			// Copies the array back after the override, so changes made in place by the override
			// reach the Java caller; a null array is skipped.
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport.net']/class[@name='HttpTransportHandler']/method[@name='setUrls' and count(parameter)=1 and parameter[1][@type='java.lang.String[]']]"
		[Register ("setUrls", "([Ljava/lang/String;)V", "GetSetUrls_arrayLjava_lang_String_Handler")]
		public virtual unsafe void SetUrls (string[] p0)
		{
			const string __id = "setUrls.([Ljava/lang/String;)V";
			// Builds a Java `String[]` from `p0` and passes it as the only argument.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				if (p0 != null) {
					// Copies back any elements the Java method replaced, then frees the local
					// array reference; both steps apply only when `p0` is not null.
					JNIEnv.CopyArray (native_p0, p0);
					JNIEnv.DeleteLocalRef (native_p0);
				}
				global::System.GC.KeepAlive (p0);
			}
		}

	}
}

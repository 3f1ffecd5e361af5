/*
 * Lets managed code call a Java object that implements the HAFrameworkInstance interface, and lets
 * Java call back into a managed implementation. The constructor checks the raw handle and keeps a
 * global reference to the object's runtime class. Each public method looks up its Java method ID
 * against that class on first use, turns its arguments into JNI values, makes a void call and
 * releases any local references it made. In the other direction, each Get…Handler method builds
 * and caches a delegate over a static n_ method, which finds the managed peer and forwards the
 * call. Dispose releases the class reference.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Text;

using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Framework
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/interface[@name='HAFrameworkInstance']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance", DoNotGenerateAcw=true)]
	internal class IHAFrameworkInstanceInvoker : global::Java.Lang.Object, global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance {
		/// <summary>
		/// Global reference to the concrete runtime class of the wrapped Java object, not the
		/// interface, so method lookups resolve against the real implementation. It is set once in
		/// the constructor and reset to zero in Dispose; every cached method ID in this instance
		/// was looked up against it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Handle of the interface class itself, taken from the shared _members, and used only by
		/// Validate for the instance-of check. Being static, it is the same for every invoker.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Every instance returns the same static _members, so JNI type data for the interface
			// is shared rather than held per object.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			// Unlike JniPeerMembers, this is per instance: it hands the runtime the concrete class
			// held in class_ref.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			// Reports the managed type registered with _members, which is this invoker type.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Maps a raw JNI handle to a managed IHAFrameworkInstance through the runtime's peer
		/// lookup. The transfer value says whether the caller's reference is given up by the call
		/// or left for the caller to release.
		/// </summary>
		public static global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the constructor's base call, so a handle that is not an HAFrameworkInstance
		/// is rejected before any managed peer is built around it. The message names the object's
		/// actual Java class next to the expected interface name, for example "Unable to convert
		/// instance of type 'X' to type
		/// 'com.galvorio.torrelio.analytics.framework.HAFrameworkInstance'." for a handle whose
		/// class is X.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.galvorio.torrelio.analytics.framework.HAFrameworkInstance"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The zero check and the reset just after it mean a second Dispose call does not
			// delete the same global reference twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			// The class reference is released before the base dispose releases the object handle
			// itself.
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validate is called in the base initializer argument, so it throws before the base
		/// constructor takes ownership of the handle.
		/// </summary>
		public IHAFrameworkInstanceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference, valid only in the current JNI frame. It is
			// promoted to a global reference so class_ref stays usable on later calls and other
			// threads. The local copy is then deleted right away so it does not sit in the local
			// reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Static cache shared by all instances for the Java-to-managed clearCacheData delegate; it
		/// stays null until the first handler request.
		/// </summary>
		static Delegate cb_clearCacheData_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate once and then returns the cached one. The cast picks the native
		/// shape from its name: P for each pointer (env, this), L for an object reference, J for a
		/// long, Z for a boolean, and V for void. So PPL_V matches n_ClearCacheData's env, this and
		/// one string reference, and PPLLLJ_V further down matches env, this, three references and
		/// a long.
		/// </summary>
		static Delegate GetClearCacheData_Ljava_lang_String_Handler ()
		{
			if (cb_clearCacheData_Ljava_lang_String_ == null)
				cb_clearCacheData_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_ClearCacheData_Ljava_lang_String_);
			return cb_clearCacheData_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point for Java calling clearCacheData on a managed implementation. DoNotTransfer
		/// is used throughout because the JNI references belong to the calling Java frame, not to
		/// this method. The string is converted to a managed string before the call is forwarded.
		/// </summary>
		static void n_ClearCacheData_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.ClearCacheData (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Per-instance cache of the Java method ID; zero means it has not been looked up yet.
		/// </summary>
		IntPtr id_clearCacheData_Ljava_lang_String_;
		/// <summary>
		/// Converts p0 to a new Java string local reference and passes it in a one-element
		/// stack-allocated argument array. The reference is deleted after the call, since the Java
		/// call does not take ownership of it.
		/// </summary>
		public unsafe void ClearCacheData (string? p0)
		{
			if (id_clearCacheData_Ljava_lang_String_ == IntPtr.Zero)
				id_clearCacheData_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "clearCacheData", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_clearCacheData_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Static cache for the Java-to-managed onBackground delegate, shared by all instances.
		/// </summary>
		static Delegate cb_onBackground_J;
#pragma warning disable 0169
		static Delegate GetOnBackground_JHandler ()
		{
			if (cb_onBackground_J == null)
				cb_onBackground_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_OnBackground_J);
			return cb_onBackground_J;
		}

		/// <summary>
		/// The long arrives by value, so only the peer lookup is needed before forwarding.
		/// </summary>
		static void n_OnBackground_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.OnBackground (p0);
		}
#pragma warning restore 0169

		IntPtr id_onBackground_J;
		/// <summary>
		/// The long goes straight into a JValue. No JNI reference is created, so there is nothing
		/// to delete after the call.
		/// </summary>
		public unsafe void OnBackground (long p0)
		{
			if (id_onBackground_J == IntPtr.Zero)
				id_onBackground_J = JNIEnv.GetMethodID (class_ref, "onBackground", "(J)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onBackground_J, __args);
		}

		/// <summary>
		/// Static cache for the onEvent delegate taking a name, a list of JSON objects and a
		/// callback.
		/// </summary>
		static Delegate cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
#pragma warning disable 0169
		static Delegate GetOnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_Handler ()
		{
			if (cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == null)
				cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_OnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_);
			return cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		}

		/// <summary>
		/// Converts the Java list to a managed IList of JSONObject and resolves the callback to its
		/// managed peer, then forwards all three to the managed OnEvent.
		/// </summary>
		static void n_OnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p2, JniHandleOwnership.DoNotTransfer)!;
			__this.OnEvent (p0, p1, p2);
		}
#pragma warning restore 0169

		IntPtr id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		/// <summary>
		/// Makes two local references, for the string and for the list, and deletes both after the
		/// call. The callback is passed through its existing Handle and is not deleted here,
		/// because that reference belongs to its managed peer. A null callback becomes a zero
		/// handle, which Java receives as null.
		/// </summary>
		public unsafe void OnEvent (string? p0, global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p2)
		{
			if (id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == IntPtr.Zero)
				id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNIEnv.GetMethodID (class_ref, "onEvent", "(Ljava/lang/String;Ljava/util/List;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.ToLocalJniHandle (p1);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		/// <summary>
		/// Static cache for the onEvent overload that adds a trailing long argument.
		/// </summary>
		static Delegate cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
#pragma warning disable 0169
		static Delegate GetOnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_JHandler ()
		{
			if (cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J == null)
				cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLJ_V) n_OnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J);
			return cb_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
		}

		/// <summary>
		/// Same conversions as the three-argument form, with the long passed through unchanged.
		/// </summary>
		static void n_OnEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, long p3)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p2, JniHandleOwnership.DoNotTransfer)!;
			__this.OnEvent (p0, p1, p2, p3);
		}
#pragma warning restore 0169

		/// <summary>
		/// Kept apart from the three-argument ID because JNI method IDs are tied to the full
		/// signature, and the two overloads differ only by the trailing J.
		/// </summary>
		IntPtr id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
		/// <summary>
		/// Four-slot argument array: string, list, callback handle and long, in the order the
		/// descriptor lists them. Only the string and list references are created here, so only
		/// those two are deleted.
		/// </summary>
		public unsafe void OnEvent (string? p0, global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p2, long p3)
		{
			if (id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J == IntPtr.Zero)
				id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J = JNIEnv.GetMethodID (class_ref, "onEvent", "(Ljava/lang/String;Ljava/util/List;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;J)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.ToLocalJniHandle (p1);
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			__args [3] = new JValue (p3);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		/// <summary>
		/// Static cache for the onEvent overload that takes a list of stored Event objects and a
		/// callback, with no name string.
		/// </summary>
		static Delegate cb_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
#pragma warning disable 0169
		static Delegate GetOnEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_Handler ()
		{
			if (cb_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == null)
				cb_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_OnEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_);
			return cb_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		}

		/// <summary>
		/// Here the list element type is Event rather than JSONObject, so JavaList is parameterized
		/// with Event when converting the Java list.
		/// </summary>
		static void n_OnEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event>? p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p1 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p1, JniHandleOwnership.DoNotTransfer)!;
			__this.OnEvent (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		/// <summary>
		/// Only the list is turned into a new local reference and deleted afterwards. The callback
		/// handle is borrowed from its peer, or is zero for null.
		/// </summary>
		public unsafe void OnEvent (global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event>? p0, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p1)
		{
			if (id_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == IntPtr.Zero)
				id_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNIEnv.GetMethodID (class_ref, "onEvent", "(Ljava/util/List;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;)V");
			IntPtr native_p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event>.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onEvent_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Static cache for the Java-to-managed onForeground delegate.
		/// </summary>
		static Delegate cb_onForeground_J;
#pragma warning disable 0169
		static Delegate GetOnForeground_JHandler ()
		{
			if (cb_onForeground_J == null)
				cb_onForeground_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_OnForeground_J);
			return cb_onForeground_J;
		}

		/// <summary>
		/// Forwards the long unchanged to the managed OnForeground.
		/// </summary>
		static void n_OnForeground_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.OnForeground (p0);
		}
#pragma warning restore 0169

		IntPtr id_onForeground_J;
		/// <summary>
		/// Same shape as OnBackground but targets the Java method onForeground. It caches its own
		/// method ID because each Java method needs its own lookup.
		/// </summary>
		public unsafe void OnForeground (long p0)
		{
			if (id_onForeground_J == IntPtr.Zero)
				id_onForeground_J = JNIEnv.GetMethodID (class_ref, "onForeground", "(J)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onForeground_J, __args);
		}

		/// <summary>
		/// Static cache for the onReport delegate taking a string and a callback.
		/// </summary>
		static Delegate cb_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
#pragma warning disable 0169
		static Delegate GetOnReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_Handler ()
		{
			if (cb_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == null)
				cb_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_OnReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_);
			return cb_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		}

		/// <summary>
		/// Converts the string and resolves the callback peer before forwarding both to OnReport.
		/// </summary>
		static void n_OnReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p1 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p1, JniHandleOwnership.DoNotTransfer)!;
			__this.OnReport (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		/// <summary>
		/// Only the string becomes a new local reference that must be deleted. The callback is
		/// passed as its existing handle, or as zero when null.
		/// </summary>
		public unsafe void OnReport (string? p0, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p1)
		{
			if (id_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == IntPtr.Zero)
				id_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNIEnv.GetMethodID (class_ref, "onReport", "(Ljava/lang/String;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onReport_Ljava_lang_String_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Static cache for the onStreamEvent delegate taking a name, a list of JSON objects and a
		/// callback.
		/// </summary>
		static Delegate cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
#pragma warning disable 0169
		static Delegate GetOnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_Handler ()
		{
			if (cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == null)
				cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_OnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_);
			return cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		}

		/// <summary>
		/// Same conversions as the matching OnEvent callback, but forwards to OnStreamEvent.
		/// </summary>
		static void n_OnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p2, JniHandleOwnership.DoNotTransfer)!;
			__this.OnStreamEvent (p0, p1, p2);
		}
#pragma warning restore 0169

		IntPtr id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_;
		/// <summary>
		/// Marshals its arguments like the three-argument OnEvent but calls the Java method
		/// onStreamEvent. Both the string and list local references are deleted after the call.
		/// </summary>
		public unsafe void OnStreamEvent (string? p0, global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p2)
		{
			if (id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ == IntPtr.Zero)
				id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_ = JNIEnv.GetMethodID (class_ref, "onStreamEvent", "(Ljava/lang/String;Ljava/util/List;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.ToLocalJniHandle (p1);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		/// <summary>
		/// Static cache for the onStreamEvent overload with a trailing long.
		/// </summary>
		static Delegate cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
#pragma warning disable 0169
		static Delegate GetOnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_JHandler ()
		{
			if (cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J == null)
				cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLJ_V) n_OnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J);
			return cb_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
		}

		/// <summary>
		/// Adds the long as a fourth forwarded argument; no conversion is needed for it.
		/// </summary>
		static void n_OnStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, long p3)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.FromJniHandle (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback> (native_p2, JniHandleOwnership.DoNotTransfer)!;
			__this.OnStreamEvent (p0, p1, p2, p3);
		}
#pragma warning restore 0169

		/// <summary>
		/// Separate ID cache, since this descriptor ends in J and JNI resolves it as a different
		/// method from the three-argument form.
		/// </summary>
		IntPtr id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J;
		/// <summary>
		/// Four JValues in descriptor order. The callback handle is borrowed and the long needs no
		/// reference, so only the string and list references are released.
		/// </summary>
		public unsafe void OnStreamEvent (string? p0, global::System.Collections.Generic.IList<global::Org.Json.JSONObject>? p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback? p2, long p3)
		{
			if (id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J == IntPtr.Zero)
				id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J = JNIEnv.GetMethodID (class_ref, "onStreamEvent", "(Ljava/lang/String;Ljava/util/List;Lcom/galvorio/torrelio/analytics/framework/config/ICallback;J)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = global::Android.Runtime.JavaList<global::Org.Json.JSONObject>.ToLocalJniHandle (p1);
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			__args [3] = new JValue (p3);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onStreamEvent_Ljava_lang_String_Ljava_util_List_Lcom_galvorio_torrelio_analytics_framework_config_ICallback_J, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		/// <summary>
		/// Static cache for the Java-to-managed setMinSessionDuration delegate.
		/// </summary>
		static Delegate cb_setMinSessionDuration_J;
#pragma warning disable 0169
		static Delegate GetSetMinSessionDuration_JHandler ()
		{
			if (cb_setMinSessionDuration_J == null)
				cb_setMinSessionDuration_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_SetMinSessionDuration_J);
			return cb_setMinSessionDuration_J;
		}

		/// <summary>
		/// Forwards the long unchanged to the managed SetMinSessionDuration.
		/// </summary>
		static void n_SetMinSessionDuration_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetMinSessionDuration (p0);
		}
#pragma warning restore 0169

		IntPtr id_setMinSessionDuration_J;
		/// <summary>
		/// A single primitive long argument, so no local reference is made or freed.
		/// </summary>
		public unsafe void SetMinSessionDuration (long p0)
		{
			if (id_setMinSessionDuration_J == IntPtr.Zero)
				id_setMinSessionDuration_J = JNIEnv.GetMethodID (class_ref, "setMinSessionDuration", "(J)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setMinSessionDuration_J, __args);
		}

		/// <summary>
		/// Static cache for the setNeedRefreshSession delegate; Z in the name marks the Java
		/// boolean parameter.
		/// </summary>
		static Delegate cb_setNeedRefreshSession_Z;
#pragma warning disable 0169
		static Delegate GetSetNeedRefreshSession_ZHandler ()
		{
			if (cb_setNeedRefreshSession_Z == null)
				cb_setNeedRefreshSession_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetNeedRefreshSession_Z);
			return cb_setNeedRefreshSession_Z;
		}

		/// <summary>
		/// The Java boolean arrives already as a managed bool and is forwarded as is.
		/// </summary>
		static void n_SetNeedRefreshSession_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetNeedRefreshSession (p0);
		}
#pragma warning restore 0169

		IntPtr id_setNeedRefreshSession_Z;
		/// <summary>
		/// Wraps the bool in a JValue for the "(Z)V" descriptor. No reference is created, so
		/// nothing needs cleanup.
		/// </summary>
		public unsafe void SetNeedRefreshSession (bool p0)
		{
			if (id_setNeedRefreshSession_Z == IntPtr.Zero)
				id_setNeedRefreshSession_Z = JNIEnv.GetMethodID (class_ref, "setNeedRefreshSession", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setNeedRefreshSession_Z, __args);
		}

		/// <summary>
		/// Static cache for the setSessionTimeoutDuration delegate.
		/// </summary>
		static Delegate cb_setSessionTimeoutDuration_J;
#pragma warning disable 0169
		static Delegate GetSetSessionTimeoutDuration_JHandler ()
		{
			if (cb_setSessionTimeoutDuration_J == null)
				cb_setSessionTimeoutDuration_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_SetSessionTimeoutDuration_J);
			return cb_setSessionTimeoutDuration_J;
		}

		/// <summary>
		/// Forwards the long unchanged to the managed SetSessionTimeoutDuration.
		/// </summary>
		static void n_SetSessionTimeoutDuration_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetSessionTimeoutDuration (p0);
		}
#pragma warning restore 0169

		IntPtr id_setSessionTimeoutDuration_J;
		/// <summary>
		/// Same pattern as SetMinSessionDuration, with its own cached method ID for the Java method
		/// setSessionTimeoutDuration.
		/// </summary>
		public unsafe void SetSessionTimeoutDuration (long p0)
		{
			if (id_setSessionTimeoutDuration_J == IntPtr.Zero)
				id_setSessionTimeoutDuration_J = JNIEnv.GetMethodID (class_ref, "setSessionTimeoutDuration", "(J)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setSessionTimeoutDuration_J, __args);
		}

		/// <summary>
		/// Ties the Java interface name to this invoker type. java_class_ref, JniPeerMembers and
		/// ThresholdType all read from it, so every instance shares this one registration.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance", typeof (IHAFrameworkInstanceInvoker));
	}
}

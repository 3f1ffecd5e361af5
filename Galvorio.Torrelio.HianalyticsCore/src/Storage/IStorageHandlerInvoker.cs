/*
 * Lets managed code call a Java object that implements the storage handler interface, and lets
 * Java call back into a managed implementation of it. For calls from managed code, each public
 * method looks up the JNI method ID on `class_ref` once and caches it. It then turns the arguments
 * into JNI references, invokes the Java method through `JNIEnv`, and frees the local references it
 * made. For calls from Java, each `Get…Handler` builds and caches a delegate over an `n_…` method.
 * That method resolves the managed peer, converts the JNI arguments, calls the interface member
 * and converts any result back. The constructor sets `class_ref`, which every outgoing call
 * depends on, and `Dispose` releases it.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;
using Galvorio.Torrelio.Analytics.Core.Storage;

namespace Galvorio.Torrelio.Analytics.Core.Storage {
	[global::Android.Runtime.RegisterAttribute ("com/galvorio/torrelio/analytics/core/storage/IStorageHandler", DoNotGenerateAcw=true)]
	internal partial class IStorageHandlerInvoker : global::Java.Lang.Object, global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler {
		/// <summary>
		/// Global reference to the runtime class of the wrapped object, not the interface class.
		/// Every `GetMethodID` lookup uses it, so a lookup finds the concrete class's
		/// implementation. It is set in the constructor and reset to zero in `Dispose`.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Static delegate cache shared by all instances. `GetDeleteAllHandler` creates it on first
		/// request and returns the same delegate afterwards; the other `cb_…` fields follow the
		/// same pattern.
		/// </summary>
		static Delegate cb_deleteAll;
		/// <summary>
		/// Per-instance method ID cache, zero until the first `DeleteAll` call. It is per instance
		/// because it is resolved against this instance's `class_ref`; the other `id_…` fields work
		/// the same way.
		/// </summary>
		IntPtr id_deleteAll;
		
		static Delegate cb_deleteByTag_Ljava_lang_String_;
		IntPtr id_deleteByTag_Ljava_lang_String_;
		
		/// <summary>
		/// The two-string delete keeps its own delegate and ID pair because its JNI signature
		/// differs from the one-string `deleteByTag`.
		/// </summary>
		static Delegate cb_deleteByTagType_Ljava_lang_String_Ljava_lang_String_;
		IntPtr id_deleteByTagType_Ljava_lang_String_Ljava_lang_String_;
		
		static Delegate cb_deleteEvents_Ljava_util_List_;
		IntPtr id_deleteEvents_Ljava_util_List_;
		
		static Delegate cb_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_;
		IntPtr id_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_;
		
		static Delegate cb_insertEx_Ljava_util_List_;
		IntPtr id_insertEx_Ljava_util_List_;
		
		static Delegate cb_readBySql_Ljava_lang_String_;
		IntPtr id_readBySql_Ljava_lang_String_;
		
		static Delegate cb_readEvents_Ljava_lang_String_;
		IntPtr id_readEvents_Ljava_lang_String_;
		
		/// <summary>
		/// Separate cache pair for the two-argument `readEvents` overload; the name encodes the JNI
		/// parameter list so the two overloads never share an ID.
		/// </summary>
		static Delegate cb_readEvents_Ljava_lang_String_Ljava_lang_String_;
		IntPtr id_readEvents_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Handle of the Java interface class itself, taken from `_members`. `Validate` uses it for
		/// the type check, while `class_ref` holds the concrete class of one instance.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Exposes the shared static member table, so every instance resolves against the same
			// peer type.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Returns the concrete class reference from the constructor; after `Dispose` this is
			// zero.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			// Reports the managed type registered in `_members`, which is this invoker type.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Returns the managed peer already tied to `handle` if one exists, otherwise a wrapper for
		/// it. `transfer` states whether the caller's reference is handed over or kept.
		/// </summary>
		public static global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base-constructor argument, so it checks the handle before the base object
		/// adopts it.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			// If the Java object does not implement the interface, an `InvalidCastException` names
			// both the actual Java class and the expected interface, and no wrapper is built.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.galvorio.torrelio.analytics.core.storage.IStorageHandler"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Deletes the global class reference only while it is nonzero. Zeroing it right after
			// means a second `Dispose` deletes nothing twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// The base constructor runs first, so `Handle` is valid when the body asks for its class.
		/// </summary>
		public IStorageHandlerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// `GetObjectClass` yields a local reference, which lasts only for the current JNI
			// frame. It is promoted to a global reference so later calls can keep using it, and
			// then the local one is freed.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		/// <summary>
		/// Supplies the delegate Java uses to reach `n_DeleteAll`; the marshal type
		/// `_JniMarshal_PP_V` means the environment pointer, the `this` pointer and a void return.
		/// </summary>
		static Delegate GetDeleteAllHandler ()
		{
			if (cb_deleteAll == null)
				cb_deleteAll = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_DeleteAll);
			return cb_deleteAll;
		}

		/// <summary>
		/// Entry point for Java calls. The Java `this` is resolved to its managed peer with
		/// `DoNotTransfer`, so the reference stays owned by the caller.
		/// </summary>
		static void n_DeleteAll (IntPtr jnienv, IntPtr native__this)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.DeleteAll ();
		}

		public unsafe void DeleteAll ()
		{
			// `"()V"` is the JNI signature for no parameters and a void return; it is looked up
			// only while the cached ID is zero.
			if (id_deleteAll == IntPtr.Zero)
				id_deleteAll = JNIEnv.GetMethodID (class_ref, "deleteAll", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_deleteAll);
		}

		static Delegate GetDeleteByTag_Ljava_lang_String_Handler ()
		{
			if (cb_deleteByTag_Ljava_lang_String_ == null)
				cb_deleteByTag_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_DeleteByTag_Ljava_lang_String_);
			return cb_deleteByTag_Ljava_lang_String_;
		}

		static void n_DeleteByTag_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The Java string is copied into a managed string without taking over the caller's
			// reference.
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.DeleteByTag (p0);
		}

		public unsafe void DeleteByTag (string? p0)
		{
			if (id_deleteByTag_Ljava_lang_String_ == IntPtr.Zero)
				id_deleteByTag_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "deleteByTag", "(Ljava/lang/String;)V");
			// `NewString` creates a new local reference, which is released after the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// The argument array lives on the stack and holds exactly as many slots as the JNI
			// signature has parameters.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			// Invokes the Java method by cached ID on the wrapped object, passing the stack
			// arguments in signature order.
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_deleteByTag_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate GetDeleteByTagType_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_deleteByTagType_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_deleteByTagType_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_DeleteByTagType_Ljava_lang_String_Ljava_lang_String_);
			return cb_deleteByTagType_Ljava_lang_String_Ljava_lang_String_;
		}

		static void n_DeleteByTagType_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Both strings are converted in parameter order: p0 is the first, p1 the second.
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			string? p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer)!;
			__this.DeleteByTagType (p0, p1);
		}

		public unsafe void DeleteByTagType (string? p0, string? p1)
		{
			if (id_deleteByTagType_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_deleteByTagType_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "deleteByTagType", "(Ljava/lang/String;Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			// Two slots in the order p0, p1, matching `(Ljava/lang/String;Ljava/lang/String;)V`.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_deleteByTagType_Ljava_lang_String_Ljava_lang_String_, __args);
			// Both local string references are freed after the call, the same way as in the
			// one-argument method.
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		static Delegate GetDeleteEvents_Ljava_util_List_Handler ()
		{
			if (cb_deleteEvents_Ljava_util_List_ == null)
				cb_deleteEvents_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_DeleteEvents_Ljava_util_List_);
			return cb_deleteEvents_Ljava_util_List_;
		}

		static void n_DeleteEvents_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The incoming Java `List` is wrapped as a managed `IList` of events without taking
			// ownership of the caller's reference.
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.DeleteEvents (p0);
		}

		public unsafe void DeleteEvents (global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? p0)
		{
			if (id_deleteEvents_Ljava_util_List_ == IntPtr.Zero)
				id_deleteEvents_Ljava_util_List_ = JNIEnv.GetMethodID (class_ref, "deleteEvents", "(Ljava/util/List;)V");
			// `ToLocalJniHandle` produces a local Java list reference for the managed list, which
			// is freed once the call returns.
			IntPtr native_p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_deleteEvents_Ljava_util_List_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate GetInsert_Lcom_galvorio_torrelio_analytics_core_storage_Event_Handler ()
		{
			if (cb_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_ == null)
				cb_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_J) n_Insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_);
			return cb_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_;
		}

		/// <summary>
		/// The `long` from the managed implementation passes straight back to Java, matching the
		/// `J` return in the signature.
		/// </summary>
		static long n_Insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The Java event is resolved to its managed `Event` peer without taking ownership of
			// the reference.
			global::Galvorio.Torrelio.Analytics.Core.Storage.Event? p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.Event> (native_p0, JniHandleOwnership.DoNotTransfer)!;
			long __ret = __this.Insert (p0);
			return __ret;
		}

		public unsafe long Insert (global::Galvorio.Torrelio.Analytics.Core.Storage.Event? p0)
		{
			if (id_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_ == IntPtr.Zero)
				id_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_ = JNIEnv.GetMethodID (class_ref, "insert", "(Lcom/galvorio/torrelio/analytics/core/storage/Event;)J");
			JValue* __args = stackalloc JValue [1];
			// A null event is sent as a null reference (`IntPtr.Zero`). Otherwise the event's
			// existing handle is passed, so no local reference is created here and none needs
			// freeing.
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			// `CallLongMethod` returns the Java `long` result directly as the method's value.
			long __ret = JNIEnv.CallLongMethod  (((global::Java.Lang.Object) this).Handle, id_insert_Lcom_galvorio_torrelio_analytics_core_storage_Event_, __args);
			return __ret;
		}

		static Delegate GetInsertEx_Ljava_util_List_Handler ()
		{
			if (cb_insertEx_Ljava_util_List_ == null)
				cb_insertEx_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_InsertEx_Ljava_util_List_);
			return cb_insertEx_Ljava_util_List_;
		}

		static void n_InsertEx_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Same list conversion as for `deleteEvents`; `insertEx` differs only in the Java
			// method it reaches.
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.InsertEx (p0);
		}

		public unsafe void InsertEx (global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? p0)
		{
			if (id_insertEx_Ljava_util_List_ == IntPtr.Zero)
				id_insertEx_Ljava_util_List_ = JNIEnv.GetMethodID (class_ref, "insertEx", "(Ljava/util/List;)V");
			IntPtr native_p0 = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_insertEx_Ljava_util_List_, __args);
			// Frees the temporary list reference made for the argument.
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate GetReadBySql_Ljava_lang_String_Handler ()
		{
			if (cb_readBySql_Ljava_lang_String_ == null)
				cb_readBySql_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_ReadBySql_Ljava_lang_String_);
			return cb_readBySql_Ljava_lang_String_;
		}

		static IntPtr n_ReadBySql_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = __this.ReadBySql (p0);
			// The managed result list becomes a new local Java reference, which is handed back to
			// Java as the native method's return value.
			return global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.ToLocalJniHandle (__ret);
		}

		public unsafe global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? ReadBySql (string? p0)
		{
			if (id_readBySql_Ljava_lang_String_ == IntPtr.Zero)
				id_readBySql_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "readBySql", "(Ljava/lang/String;)Ljava/util/List;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			// The returned list's local reference is given to the wrapper through
			// `TransferLocalRef`, so the wrapper takes charge of freeing it and this method does
			// not delete it.
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.FromJniHandle (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_readBySql_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef)!;
			// Only the argument string is freed here.
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}

		static Delegate GetReadEvents_Ljava_lang_String_Handler ()
		{
			if (cb_readEvents_Ljava_lang_String_ == null)
				cb_readEvents_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_ReadEvents_Ljava_lang_String_);
			return cb_readEvents_Ljava_lang_String_;
		}

		/// <summary>
		/// One-string `readEvents` callback; Java chooses it over the two-string form by signature,
		/// because each form has its own delegate.
		/// </summary>
		static IntPtr n_ReadEvents_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = __this.ReadEvents (p0);
			return global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.ToLocalJniHandle (__ret);
		}

		public unsafe global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? ReadEvents (string? p0)
		{
			if (id_readEvents_Ljava_lang_String_ == IntPtr.Zero)
				id_readEvents_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "readEvents", "(Ljava/lang/String;)Ljava/util/List;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.FromJniHandle (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_readEvents_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef)!;
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}

		static Delegate GetReadEvents_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_readEvents_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_readEvents_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_ReadEvents_Ljava_lang_String_Ljava_lang_String_);
			return cb_readEvents_Ljava_lang_String_Ljava_lang_String_;
		}

		static IntPtr n_ReadEvents_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			string? p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer)!;
			// Both strings go to the two-argument `ReadEvents`, in order.
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = __this.ReadEvents (p0, p1);
			return global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.ToLocalJniHandle (__ret);
		}

		public unsafe global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? ReadEvents (string? p0, string? p1)
		{
			if (id_readEvents_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_readEvents_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "readEvents", "(Ljava/lang/String;Ljava/lang/String;)Ljava/util/List;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			// As in the one-argument form, the result reference is handed to the wrapper and both
			// argument strings are freed afterwards.
			global::System.Collections.Generic.IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>? __ret = global::Android.Runtime.JavaList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event?>.FromJniHandle (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_readEvents_Ljava_lang_String_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef)!;
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
			return __ret;
		}
		/// <summary>
		/// Shared peer-member table keyed by the Java interface name and tied to this invoker type.
		/// `java_class_ref`, `JniPeerMembers` and `ThresholdType` all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/core/storage/IStorageHandler", typeof (IStorageHandlerInvoker));
	}
}

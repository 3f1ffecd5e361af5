/*
 * Wraps a Java analytics event object so .NET code can read and write its fields, copy it, and
 * move it to and from JSON through JNI. Each C# member invokes its Java counterpart on this
 * wrapper's Java object, which it looks up in the shared _members table by a name-plus-signature
 * string. Calls from Java come back through static n_ callbacks. Get...Handler methods build each
 * callback's delegate on first request and cache it in a cb_ field. Each callback finds the
 * managed wrapper and calls the virtual C# member. Strings cross as temporary Java local
 * references, while Long, JSONObject and Event values cross as object handles.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Core.Storage {
	/// <summary>
	/// The Register name must match the Java class exactly, because _members resolves every method
	/// against it. DoNotGenerateAcw=true means the build produces no Java wrapper class for this
	/// type, since the Java class itself already exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/core/storage/Event", DoNotGenerateAcw=true)]
	public class Event : global::Java.Lang.Object, global::Java.Lang.ICloneable {

		/// <summary>
		/// One table of cached JNI lookups shared by every instance member, constructor and
		/// callback in the class. Its class name string must stay identical to the one in the
		/// Register attribute, or lookups would target a different Java class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/core/storage/Event", typeof (Event));

		/// <summary>
		/// Raw JNI handle of the Java Event class, read from the shared _members table each time it
		/// is asked for.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			// Reports the Java class handle for this binding, the same one class_ref returns.
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			// Paired with ThresholdClass: the .NET type that corresponds to that Java class.
			get { return typeof (Event); }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Hands the shared _members table to Java.Lang.Object, so operations in the base class
			// use this class's lookups.
			get { return _members; }
		}

		/// <summary>
		/// Wraps a Java object that already exists, such as one returned from a Java call. transfer
		/// says whether this wrapper takes over the reference it is given or leaves it with the
		/// caller.
		/// </summary>
		protected Event (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached callback for Java's getAssociationid. It stays null until
		/// GetGetAssociationidHandler is first asked for it.
		/// </summary>
		static Delegate? cb_getAssociationid;
#pragma warning disable 0169
		/// <summary>
		/// Named as the third argument of the Register attribute on the Associationid getter, which
		/// is how the runtime finds it. It builds the delegate once and reuses it on every later
		/// request.
		/// </summary>
		static Delegate GetGetAssociationidHandler ()
		{
			if (cb_getAssociationid == null)
				cb_getAssociationid = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAssociationid);
			return cb_getAssociationid;
		}

		/// <summary>
		/// Entry point used when Java calls getAssociationid on this object's managed peer.
		/// native__this is resolved to the C# wrapper with DoNotTransfer, because that reference
		/// still belongs to the Java caller.
		/// </summary>
		static IntPtr n_GetAssociationid (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Reads the virtual C# property, so a subclass override supplies the value. The result
			// is handed back as a new Java string reference.
			return Android.Runtime.JNIEnv.NewString (__this.Associationid);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached callback for Java's setAssociationid, built on first request by the handler
		/// below.
		/// </summary>
		static Delegate? cb_setAssociationid_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetAssociationid_Ljava_lang_String_Handler ()
		{
			if (cb_setAssociationid_Ljava_lang_String_ == null)
				cb_setAssociationid_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetAssociationid_Ljava_lang_String_);
			return cb_setAssociationid_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-.NET path for setAssociationid: the incoming string reference is copied into a
		/// .NET string and assigned through the virtual C# property.
		/// </summary>
		static void n_SetAssociationid_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// DoNotTransfer leaves the argument reference with the Java caller; GetString only
			// copies the text out of it.
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Associationid = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// The getter calls getAssociationid virtually on the Java object and converts the result.
		/// TransferLocalRef lets GetString release the returned local reference once the text is
		/// copied. The setter mirrors this through setAssociationid.
		/// </summary>
		public virtual unsafe string? Associationid {
			[global::Android.Runtime.Register ("getAssociationid", "()Ljava/lang/String;", "GetGetAssociationidHandler")]
			get {
				const string __id = "getAssociationid.()Ljava/lang/String;";
				// getAssociationid takes no arguments, so null is passed instead of an argument
				// array.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setAssociationid", "(Ljava/lang/String;)V", "GetSetAssociationid_Ljava_lang_String_Handler")]
			set {
				const string __id = "setAssociationid.(Ljava/lang/String;)V";
				// NewString makes a Java local reference that this setter owns. The finally block
				// deletes it even when the Java call throws, so repeated sets do not pile up local
				// references.
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					// One-slot argument array on the stack; it only has to live until
					// InvokeVirtualVoidMethod returns.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Content, like each string property after it, follows the same getter, setter and
		/// callback pattern as Associationid and differs only in the Java method names.
		/// </summary>
		static Delegate? cb_getContent;
#pragma warning disable 0169
		static Delegate GetGetContentHandler ()
		{
			if (cb_getContent == null)
				cb_getContent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetContent);
			return cb_getContent;
		}

		static IntPtr n_GetContent (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Converts the C# string into a fresh Java string that the Java caller receives.
			return Android.Runtime.JNIEnv.NewString (__this.Content);
		}
#pragma warning restore 0169

		static Delegate? cb_setContent_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetContent_Ljava_lang_String_Handler ()
		{
			if (cb_setContent_Ljava_lang_String_ == null)
				cb_setContent_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetContent_Ljava_lang_String_);
			return cb_setContent_Ljava_lang_String_;
		}

		static void n_SetContent_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Content = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Backed only by Java's getContent and setContent. This class keeps no field of its own,
		/// so every read and write goes to the Java object.
		/// </summary>
		public virtual unsafe string? Content {
			[global::Android.Runtime.Register ("getContent", "()Ljava/lang/String;", "GetGetContentHandler")]
			get {
				const string __id = "getContent.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setContent", "(Ljava/lang/String;)V", "GetSetContent_Ljava_lang_String_Handler")]
			set {
				const string __id = "setContent.(Ljava/lang/String;)V";
				// This local reference is released in the finally block below, whatever the
				// outcome of the call.
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Callback cache for Java's getEvtid, filled lazily like the others.
		/// </summary>
		static Delegate? cb_getEvtid;
#pragma warning disable 0169
		static Delegate GetGetEvtidHandler ()
		{
			if (cb_getEvtid == null)
				cb_getEvtid = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetEvtid);
			return cb_getEvtid;
		}

		static IntPtr n_GetEvtid (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.Evtid);
		}
#pragma warning restore 0169

		static Delegate? cb_setEvtid_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetEvtid_Ljava_lang_String_Handler ()
		{
			if (cb_setEvtid_Ljava_lang_String_ == null)
				cb_setEvtid_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetEvtid_Ljava_lang_String_);
			return cb_setEvtid_Ljava_lang_String_;
		}

		static void n_SetEvtid_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Evtid = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Evtid wraps getEvtid and setEvtid with the same string marshalling as the other text
		/// properties.
		/// </summary>
		public virtual unsafe string? Evtid {
			[global::Android.Runtime.Register ("getEvtid", "()Ljava/lang/String;", "GetGetEvtidHandler")]
			get {
				const string __id = "getEvtid.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setEvtid", "(Ljava/lang/String;)V", "GetSetEvtid_Ljava_lang_String_Handler")]
			set {
				const string __id = "setEvtid.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static Delegate? cb_getEvttime;
#pragma warning disable 0169
		static Delegate GetGetEvttimeHandler ()
		{
			if (cb_getEvttime == null)
				cb_getEvttime = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetEvttime);
			return cb_getEvttime;
		}

		static IntPtr n_GetEvttime (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.Evttime);
		}
#pragma warning restore 0169

		static Delegate? cb_setEvttime_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetEvttime_Ljava_lang_String_Handler ()
		{
			if (cb_setEvttime_Ljava_lang_String_ == null)
				cb_setEvttime_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetEvttime_Ljava_lang_String_);
			return cb_setEvttime_Ljava_lang_String_;
		}

		static void n_SetEvttime_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Evttime = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Evttime is carried as a string on both sides; nothing here parses or formats it as a
		/// time.
		/// </summary>
		public virtual unsafe string? Evttime {
			[global::Android.Runtime.Register ("getEvttime", "()Ljava/lang/String;", "GetGetEvttimeHandler")]
			get {
				const string __id = "getEvttime.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setEvttime", "(Ljava/lang/String;)V", "GetSetEvttime_Ljava_lang_String_Handler")]
			set {
				const string __id = "setEvttime.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Lazily built delegate for Java's getEvttype.
		/// </summary>
		static Delegate? cb_getEvttype;
#pragma warning disable 0169
		static Delegate GetGetEvttypeHandler ()
		{
			if (cb_getEvttype == null)
				cb_getEvttype = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetEvttype);
			return cb_getEvttype;
		}

		static IntPtr n_GetEvttype (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.Evttype);
		}
#pragma warning restore 0169

		static Delegate? cb_setEvttype_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetEvttype_Ljava_lang_String_Handler ()
		{
			if (cb_setEvttype_Ljava_lang_String_ == null)
				cb_setEvttype_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetEvttype_Ljava_lang_String_);
			return cb_setEvttype_Ljava_lang_String_;
		}

		static void n_SetEvttype_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Evttype = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Evttype wraps getEvttype and setEvttype, and its values pass through unchanged as
		/// strings.
		/// </summary>
		public virtual unsafe string? Evttype {
			[global::Android.Runtime.Register ("getEvttype", "()Ljava/lang/String;", "GetGetEvttypeHandler")]
			get {
				const string __id = "getEvttype.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setEvttype", "(Ljava/lang/String;)V", "GetSetEvttype_Ljava_lang_String_Handler")]
			set {
				const string __id = "setEvttype.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Cached callback for getId, the one property carried as a Java Long object rather than a
		/// string.
		/// </summary>
		static Delegate? cb_getId;
#pragma warning disable 0169
		static Delegate GetGetIdHandler ()
		{
			if (cb_getId == null)
				cb_getId = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetId);
			return cb_getId;
		}

		static IntPtr n_GetId (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// ToLocalJniHandle gives Java a new local reference to the Long's Java object, and a
			// null Id becomes a Java null.
			return Android.Runtime.JNIEnv.ToLocalJniHandle (__this.Id);
		}
#pragma warning restore 0169

		static Delegate? cb_setId_Ljava_lang_Long_;
#pragma warning disable 0169
		static Delegate GetSetId_Ljava_lang_Long_Handler ()
		{
			if (cb_setId_Ljava_lang_Long_ == null)
				cb_setId_Ljava_lang_Long_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetId_Ljava_lang_Long_);
			return cb_setId_Ljava_lang_Long_;
		}

		static void n_SetId_Ljava_lang_Long_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Wraps the incoming Java Long with DoNotTransfer, leaving the reference with the Java
			// caller. No conversion to a .NET long takes place.
			var p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Long> (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Id = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Id stays a Java Long rather than a .NET long, so it can be null just as on the Java
		/// side.
		/// </summary>
		public virtual unsafe global::Java.Lang.Long? Id {
			[global::Android.Runtime.Register ("getId", "()Ljava/lang/Long;", "GetGetIdHandler")]
			get {
				const string __id = "getId.()Ljava/lang/Long;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// TransferLocalRef hands the returned local reference to the Long wrapper, so
				// nothing has to be freed here.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Long> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setId", "(Ljava/lang/Long;)V", "GetSetId_Ljava_lang_Long_Handler")]
			set {
				const string __id = "setId.(Ljava/lang/Long;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// No new reference is made: the handle of the existing Long wrapper is passed
					// directly, or IntPtr.Zero for null.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Keeps the Long wrapper reachable until the Java call has returned, so its
					// handle stays valid while Java uses it. There is no local reference to delete
					// here.
					GC.KeepAlive (value);
				}
			}
		}

		/// <summary>
		/// Callback cache for Java's getPid.
		/// </summary>
		static Delegate? cb_getPid;
#pragma warning disable 0169
		static Delegate GetGetPidHandler ()
		{
			if (cb_getPid == null)
				cb_getPid = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPid);
			return cb_getPid;
		}

		static IntPtr n_GetPid (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.Pid);
		}
#pragma warning restore 0169

		static Delegate? cb_setPid_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetPid_Ljava_lang_String_Handler ()
		{
			if (cb_setPid_Ljava_lang_String_ == null)
				cb_setPid_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetPid_Ljava_lang_String_);
			return cb_setPid_Ljava_lang_String_;
		}

		static void n_SetPid_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Pid = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Pid wraps getPid and setPid with the usual string marshalling.
		/// </summary>
		public virtual unsafe string? Pid {
			[global::Android.Runtime.Register ("getPid", "()Ljava/lang/String;", "GetGetPidHandler")]
			get {
				const string __id = "getPid.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setPid", "(Ljava/lang/String;)V", "GetSetPid_Ljava_lang_String_Handler")]
			set {
				const string __id = "setPid.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Callback cache for Java's getServiceTag.
		/// </summary>
		static Delegate? cb_getServiceTag;
#pragma warning disable 0169
		static Delegate GetGetServiceTagHandler ()
		{
			if (cb_getServiceTag == null)
				cb_getServiceTag = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetServiceTag);
			return cb_getServiceTag;
		}

		static IntPtr n_GetServiceTag (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.ServiceTag);
		}
#pragma warning restore 0169

		static Delegate? cb_setServiceTag_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetServiceTag_Ljava_lang_String_Handler ()
		{
			if (cb_setServiceTag_Ljava_lang_String_ == null)
				cb_setServiceTag_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetServiceTag_Ljava_lang_String_);
			return cb_setServiceTag_Ljava_lang_String_;
		}

		static void n_SetServiceTag_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.ServiceTag = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// ServiceTag wraps getServiceTag and setServiceTag.
		/// </summary>
		public virtual unsafe string? ServiceTag {
			[global::Android.Runtime.Register ("getServiceTag", "()Ljava/lang/String;", "GetGetServiceTagHandler")]
			get {
				const string __id = "getServiceTag.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setServiceTag", "(Ljava/lang/String;)V", "GetSetServiceTag_Ljava_lang_String_Handler")]
			set {
				const string __id = "setServiceTag.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static Delegate? cb_getSessionName;
#pragma warning disable 0169
		static Delegate GetGetSessionNameHandler ()
		{
			if (cb_getSessionName == null)
				cb_getSessionName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSessionName);
			return cb_getSessionName;
		}

		static IntPtr n_GetSessionName (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.SessionName);
		}
#pragma warning restore 0169

		static Delegate? cb_setSessionName_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetSessionName_Ljava_lang_String_Handler ()
		{
			if (cb_setSessionName_Ljava_lang_String_ == null)
				cb_setSessionName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetSessionName_Ljava_lang_String_);
			return cb_setSessionName_Ljava_lang_String_;
		}

		static void n_SetSessionName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.SessionName = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// SessionName and Sessionid below are separate Java properties with separate callbacks;
		/// they share only the marshalling pattern.
		/// </summary>
		public virtual unsafe string? SessionName {
			[global::Android.Runtime.Register ("getSessionName", "()Ljava/lang/String;", "GetGetSessionNameHandler")]
			get {
				const string __id = "getSessionName.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setSessionName", "(Ljava/lang/String;)V", "GetSetSessionName_Ljava_lang_String_Handler")]
			set {
				const string __id = "setSessionName.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static Delegate? cb_getSessionid;
#pragma warning disable 0169
		static Delegate GetGetSessionidHandler ()
		{
			if (cb_getSessionid == null)
				cb_getSessionid = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSessionid);
			return cb_getSessionid;
		}

		static IntPtr n_GetSessionid (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			return Android.Runtime.JNIEnv.NewString (__this.Sessionid);
		}
#pragma warning restore 0169

		static Delegate? cb_setSessionid_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetSessionid_Ljava_lang_String_Handler ()
		{
			if (cb_setSessionid_Ljava_lang_String_ == null)
				cb_setSessionid_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetSessionid_Ljava_lang_String_);
			return cb_setSessionid_Ljava_lang_String_;
		}

		static void n_SetSessionid_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			string? p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
			__this.Sessionid = p0;
		}
#pragma warning restore 0169

		public virtual unsafe string? Sessionid {
			[global::Android.Runtime.Register ("getSessionid", "()Ljava/lang/String;", "GetGetSessionidHandler")]
			get {
				const string __id = "getSessionid.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setSessionid", "(Ljava/lang/String;)V", "GetSetSessionid_Ljava_lang_String_Handler")]
			set {
				const string __id = "setSessionid.(Ljava/lang/String;)V";
				IntPtr native_value = Android.Runtime.JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/class[@name='Event']/constructor[@name='Event' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe Event () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a Java object is already bound to this wrapper, so only one Java
			// object backs each instance.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			// StartCreateInstance obtains the Java object for the runtime type, which may be a
			// subclass. SetHandle binds that local reference to this wrapper and takes ownership
			// of it, and FinishCreateInstance completes construction. The three calls must stay in
			// this order.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/Long;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public unsafe Event (global::Java.Lang.Long? p0, string? p1, string? p2, string? p3, string? p4, string? p5, string? p6, string? p7, string? p8, string? p9) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same guard as the no-argument constructor: if a Java object is already bound, no new
			// one is created.
			if (Handle != IntPtr.Zero)
				return;

			// The signature fixes the Java order, one Long followed by nine strings, matching p0
			// through p9.
			const string __id = "(Ljava/lang/Long;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
			// Each string becomes a Java local reference before the try block. All nine are
			// deleted in finally once the constructor has run.
			IntPtr native_p1 = Android.Runtime.JNIEnv.NewString (p1);
			IntPtr native_p2 = Android.Runtime.JNIEnv.NewString (p2);
			IntPtr native_p3 = Android.Runtime.JNIEnv.NewString (p3);
			IntPtr native_p4 = Android.Runtime.JNIEnv.NewString (p4);
			IntPtr native_p5 = Android.Runtime.JNIEnv.NewString (p5);
			IntPtr native_p6 = Android.Runtime.JNIEnv.NewString (p6);
			IntPtr native_p7 = Android.Runtime.JNIEnv.NewString (p7);
			IntPtr native_p8 = Android.Runtime.JNIEnv.NewString (p8);
			IntPtr native_p9 = Android.Runtime.JNIEnv.NewString (p9);
			try {
				// Ten slots in parameter order. Slot 0 holds the Long handle, or IntPtr.Zero for a
				// null p0, and slots 1 to 9 hold the string references.
				JniArgumentValue* __args = stackalloc JniArgumentValue [10];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (native_p2);
				__args [3] = new JniArgumentValue (native_p3);
				__args [4] = new JniArgumentValue (native_p4);
				__args [5] = new JniArgumentValue (native_p5);
				__args [6] = new JniArgumentValue (native_p6);
				__args [7] = new JniArgumentValue (native_p7);
				__args [8] = new JniArgumentValue (native_p8);
				__args [9] = new JniArgumentValue (native_p9);
				// Same three-step creation as the no-argument constructor, with the argument array
				// passed to both the start and the finish call.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// The strings were copied into new local references, so they are freed here. p0
				// was passed by its existing handle and only needs GC.KeepAlive to stay valid
				// until the constructor returns.
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p1);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p2);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p3);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p4);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p5);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p6);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p7);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p8);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_p9);
				GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Callback cache for Java's clone, which returns an Event.
		/// </summary>
		static Delegate? cb_clone;
#pragma warning disable 0169
		static Delegate GetCloneHandler ()
		{
			if (cb_clone == null)
				cb_clone = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Clone);
			return cb_clone;
		}

		static IntPtr n_Clone (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Calls the virtual Clone and returns its Java object to the caller as a new local
			// reference.
			return Android.Runtime.JNIEnv.ToLocalJniHandle (__this.Clone ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/class[@name='Event']/method[@name='clone' and count(parameter)=0]"
		[global::Android.Runtime.Register ("clone", "()Lcom/galvorio/torrelio/analytics/core/storage/Event;", "GetCloneHandler")]
		public virtual unsafe global::Galvorio.Torrelio.Analytics.Core.Storage.Event Clone ()
		{
			// Calls Java's clone and wraps the result as an Event, with TransferLocalRef giving
			// the returned reference to that wrapper. The Java method decides what gets copied.
			const string __id = "clone.()Lcom/galvorio/torrelio/analytics/core/storage/Event;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Core.Storage.Event> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
		}

		/// <summary>
		/// Callback cache for formJson, which takes a JSONObject and returns nothing.
		/// </summary>
		static Delegate? cb_formJson_Lorg_json_JSONObject_;
#pragma warning disable 0169
		static Delegate GetFormJson_Lorg_json_JSONObject_Handler ()
		{
			if (cb_formJson_Lorg_json_JSONObject_ == null)
				cb_formJson_Lorg_json_JSONObject_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_FormJson_Lorg_json_JSONObject_);
			return cb_formJson_Lorg_json_JSONObject_;
		}

		static void n_FormJson_Lorg_json_JSONObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Wraps the JSONObject argument without taking over its reference, so a Java null
			// reaches FormJson as null.
			var p0 = global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.FormJson (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/class[@name='Event']/method[@name='formJson' and count(parameter)=1 and parameter[1][@type='org.json.JSONObject']]"
		[global::Android.Runtime.Register ("formJson", "(Lorg/json/JSONObject;)V", "GetFormJson_Lorg_json_JSONObject_Handler")]
		public virtual unsafe void FormJson (global::Org.Json.JSONObject? p0)
		{
			// Passes the JSONObject's existing handle, or IntPtr.Zero for null, to Java's
			// formJson, and the Java method decides what is read from it. GC.KeepAlive in finally
			// keeps p0 reachable until the call returns.
			const string __id = "formJson.(Lorg/json/JSONObject;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (p0);
			}
		}

		/// <summary>
		/// Callback cache for Java's toJson.
		/// </summary>
		static Delegate? cb_toJson;
#pragma warning disable 0169
		static Delegate GetToJsonHandler ()
		{
			if (cb_toJson == null)
				cb_toJson = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_ToJson);
			return cb_toJson;
		}

		static IntPtr n_ToJson (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<Galvorio.Torrelio.Analytics.Core.Storage.Event> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)! as Galvorio.Torrelio.Analytics.Core.Storage.Event;
			// Returns the JSONObject from the virtual ToJson as a new local reference; a null
			// result reaches Java as null.
			return Android.Runtime.JNIEnv.ToLocalJniHandle (__this.ToJson ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/class[@name='Event']/method[@name='toJson' and count(parameter)=0]"
		[global::Android.Runtime.Register ("toJson", "()Lorg/json/JSONObject;", "GetToJsonHandler")]
		public virtual unsafe global::Org.Json.JSONObject? ToJson ()
		{
			// Invokes Java's toJson and wraps the returned JSONObject, transferring the local
			// reference to that wrapper. The result may be null, as the return type allows.
			const string __id = "toJson.()Lorg/json/JSONObject;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

	}
}

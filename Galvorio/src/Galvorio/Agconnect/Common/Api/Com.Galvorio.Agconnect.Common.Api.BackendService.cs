/*
 * Wraps a Java backend-request API for C# through JNI, so each member forwards to a Java method or
 * field and turns the returned handles into managed wrapper objects. A caller typically creates an
 * Options.Builder, chains its setters (each returns a Builder), calls Build to get Options, and
 * passes those Options to the static SendRequest together with a request object, an int and a Java
 * Class. SendRequest returns a Task wrapper. AccessTokenType supplies the Java enum constants that
 * Builder.AccessTokenType accepts. Each wrapper type keeps its own static member table keyed by
 * its Java class name. Options and Builder also cache callback delegates, through which Java calls
 * reach overrides in managed subclasses.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Agconnect.Common.Api
{

	/// <summary>
	/// <para>Defines the interfaces for sending a request to obtain specific response data. AGConnect uses a unified gateway. All external APIs must be used through the gateway. </para>
	/// </summary>
	/// <java-name>
	/// com/galvorio/agconnect/common/api/BackendService
	/// </java-name>
	[global::Android.Runtime.Register ("com/galvorio/agconnect/common/api/BackendService", DoNotGenerateAcw=true)]
	public class BackendService : global::Java.Lang.Object {
		/// <summary>
		/// Returns the JNI class reference held by _members. The static readonly _members field is
		/// initialised before any static member of this type runs, so this getter never sees it
		/// unset.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// The base Java.Lang.Object routes its own JNI lookups through this table. Returning this
		/// type's _members makes those lookups resolve against the Java BackendService class rather
		/// than java.lang.Object.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, this tells the base class which Java class and which
		/// managed type this wrapper binds. The runtime compares these with an instance's actual
		/// type to tell this wrapper apart from managed subclasses of it.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists, such as one
		/// returned from a Java call. The transfer value says whether the wrapper takes over the
		/// incoming reference or only copies it.
		/// </summary>
		protected BackendService (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Holds one member table per wrapper type, keyed by the Java class name. Every method
		/// lookup and the class reference in BackendService go through it.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/agconnect/common/api/BackendService", typeof (BackendService));

		/// <summary>
		/// Maps this constructor to the Java no-argument constructor, whose JNI signature is ()V.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public BackendService () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle here means the Java side has already created the object and bound
			// this wrapper to it, so the constructor must not create a second Java object.
			if (Handle != IntPtr.Zero)
				return;

			// Creation takes three steps. StartCreateInstance produces the new Java object for the
			// runtime type, SetHandle binds it to this wrapper and takes over the local reference,
			// and FinishCreateInstance completes the constructor call. The handle is set between
			// the two calls so the wrapper is already bound when construction finishes.
			var __ctorResult = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__ctorResult.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
		/// <summary>
		/// <para>Sends a request. The return value is obtained by calling the getResult method in Task. <para>public Task&lt;TtsResp&gt; synthesize(TtsReq req) { 
		/// return BackendService.sendRequest(req, TtsResp.class);
		/// }</para></para>
		/// </summary>
		/// <java-name>
		/// sendRequest
		/// </java-name>
		[global::Android.Runtime.Register ("sendRequest", "(Lcom/galvorio/agconnect/common/api/BaseRequest;ILjava/lang/Class;Lcom/galvorio/agconnect/c" +
		                                                  "ommon/api/BackendService$Options;)Lcom/galvorio/hmf/tasks/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] { "Rsp" })]
		public unsafe static global::Galvorio.Hmf.Tasks.Task SendRequest (global::Galvorio.Agconnect.Common.Api.BaseRequest p0, int p1, global::Java.Lang.Class p2, global::Galvorio.Agconnect.Common.Api.BackendService.Options p3)
		{
			// The id joins the Java method name with its JNI signature: a BaseRequest, an int, a
			// Class and an Options in, a Task out. It has to match the Java declaration exactly,
			// or the method lookup fails when the call is made.
			const string __id = "sendRequest.(Lcom/galvorio/agconnect/common/api/BaseRequest;ILjava/lang/Class;Lcom/galvorio/agconnect/common/api/BackendService$Options;)Lcom/galvorio/hmf/tasks/Task;";
			try {
				// Reserves four argument slots on the stack for this call only. They are filled in
				// the order the signature declares, because JNI passes arguments by position.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				// A null managed argument becomes IntPtr.Zero, which Java receives as null.
				// Otherwise the wrapper's existing handle is passed as is, with no new reference
				// created.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// The int is passed by value, so it needs neither the null check nor a KeepAlive
				// in the finally block.
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				__args [3] = new JniArgumentValue ((p3 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p3).Handle);
				// Calls the static Java method. The result comes back as a local reference that
				// lives in the current JNI frame until GetObject takes it over.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// TransferLocalRef lets the returned wrapper take over that local reference. A
				// Java null result gives a null managed Task, so callers should check for null
				// before asking it for a result.
				return global::Java.Lang.Object.GetObject<global::Galvorio.Hmf.Tasks.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed wrappers reachable until the Java call has returned. Without
				// this, a collection during the call could release the Java objects whose handles
				// sit in the argument slots. p1 is a value type and needs none.
				global::System.GC.KeepAlive (p0);
				global::System.GC.KeepAlive (p2);
				global::System.GC.KeepAlive (p3);
			}
		}

		/// <summary>
		/// Wraps the Java enum nested in BackendService. Its constructor only wraps an existing
		/// Java reference, so values come from Java through the Expect and Must fields, ValueOf or
		/// Values.
		/// </summary>
		[global::Android.Runtime.Register ("com/galvorio/agconnect/common/api/BackendService$AccessTokenType", DoNotGenerateAcw=true)]
		public sealed class AccessTokenType : global::Java.Lang.Enum {

			/// <java-name>
			/// EXPECT
			/// </java-name>
			[global::Android.Runtime.Register ("EXPECT")]
			public static global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType Expect {
				get {
					// Each read fetches the static Java field again through _members and wraps the
					// returned reference with ownership. This class stores no copy of the
					// constant.
					const string __id = "EXPECT.Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <java-name>
			/// MUST
			/// </java-name>
			[global::Android.Runtime.Register ("MUST")]
			public static global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType Must {
				get {
					// Follows the same pattern as Expect but reads the Java constant named MUST.
					// Either constant can be passed to Builder.AccessTokenType.
					const string __id = "MUST.Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;";
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}
			/// <summary>
			/// Returns the enum's own Java class reference, resolved through the _members declared
			/// in this nested type rather than the one in BackendService.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// These are the same member-table and threshold overrides as on BackendService, bound
			/// here to the enum's table so base-class lookups target the enum's Java class.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Runtime-only constructor that wraps a reference Java already holds, such as a
			/// constant returned by Expect, Must, ValueOf or Values.
			/// </summary>
			internal AccessTokenType (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Because this field is declared inside the nested type, it hides
			/// BackendService._members. Every lookup in AccessTokenType therefore resolves against
			/// the enum's Java class.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/agconnect/common/api/BackendService$AccessTokenType", typeof (AccessTokenType));

			/// <java-name>
			/// valueOf
			/// </java-name>
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType" +
			                                              ";", "")]
			public unsafe static global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType ValueOf (string p0)
			{
				// Copies the managed string into a new Java string local reference. The finally
				// block deletes that reference, so it is released even when the Java call throws.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_p0);
					// Java enum valueOf matches the exact, case-sensitive constant name. For
					// example, "EXPECT" returns the same constant as Expect, while "expect" makes
					// the Java call throw.
					var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/galvorio/agconnect/common/api/BackendServic" +
					                                                      "e$AccessTokenType;", __args);
					// The returned constant is wrapped with TransferLocalRef, so the wrapper owns
					// that reference. The string cleanup in the finally block affects only
					// native_p0.
					return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
				}
			}


			/// <java-name>
			/// values
			/// </java-name>
			[global::Android.Runtime.Register ("values", "()[Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;", "")]
			public unsafe static global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType[] Values ()
			{
				// Calls the static values() method, then GetArray copies the Java array into a
				// managed array whose elements are wrapped as AccessTokenType. TransferLocalRef
				// hands over the Java array reference so it does not outlive the copy. Elements
				// follow the enum's declaration order.
				return (global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType));
			}

		}

		/// <summary>
		/// <para>Defines some parameter settings for sending a request. </para>
		/// </summary>
		/// <java-name>
		/// com/galvorio/agconnect/common/api/BackendService$Options
		/// </java-name>
		[global::Android.Runtime.Register ("com/galvorio/agconnect/common/api/BackendService$Options", DoNotGenerateAcw=true)]
		public class Options : global::Java.Lang.Object {
			/// <summary>
			/// Options values are read here through Java getters and set through Builder; the two
			/// refreshed flags are the only properties that also have setters. This getter returns
			/// the Java class reference of the nested Options type.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an existing Java Options object. Options has no public constructor in this
			/// class, so managed code obtains instances from Builder.Build or from Java.
			/// </summary>
			protected Options (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Hides the outer _members, so every Options method lookup goes to the Java Options
			/// class instead of BackendService.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/agconnect/common/api/BackendService$Options", typeof (Options));

			/// <java-name>
			/// isAccessTokenRefreshed
			/// </java-name>
			static Delegate cb_isAccessTokenRefreshed;
			/// <summary>
			/// This connector is named in the Register attribute on the AccessTokenRefreshed
			/// getter. The delegate is created on first request and kept in the static field, so
			/// later requests reuse it and it stays reachable while Java holds the native callback.
			/// </summary>
			static Delegate GetIsAccessTokenRefreshedHandler ()
			{
				if (cb_isAccessTokenRefreshed == null)
					cb_isAccessTokenRefreshed = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsAccessTokenRefreshed);
				return cb_isAccessTokenRefreshed;
			}

			/// <summary>
			/// Java calls this entry point when a managed subclass overrides AccessTokenRefreshed.
			/// It finds the managed peer for the Java this-reference without taking ownership,
			/// because that reference belongs to the caller's frame. It then reads the virtual
			/// property, so the override runs.
			/// </summary>
			static bool n_IsAccessTokenRefreshed (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return __this.AccessTokenRefreshed;
			}

			/// <java-name>
			/// setAccessTokenRefreshed
			/// </java-name>
			static Delegate cb_setAccessTokenRefreshed_Z;
			/// <summary>
			/// Caches the setter's connector lazily in the same way as the getter's, and it is
			/// named by the setter's Register attribute.
			/// </summary>
			static Delegate GetSetAccessTokenRefreshed_ZHandler ()
			{
				if (cb_setAccessTokenRefreshed_Z == null)
					cb_setAccessTokenRefreshed_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetAccessTokenRefreshed_Z);
				return cb_setAccessTokenRefreshed_Z;
			}

			/// <summary>
			/// Java passes the new flag in p0. Assigning it to the virtual property lets a managed
			/// override receive the value.
			/// </summary>
			static void n_SetAccessTokenRefreshed_Z (IntPtr jnienv, IntPtr native__this, bool p0)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.AccessTokenRefreshed = p0;
			}

			/// <summary>
			/// The getter and setter map to the Java isAccessTokenRefreshed and
			/// setAccessTokenRefreshed pair. Each Register attribute names the connector that binds
			/// a managed override for that one accessor.
			/// </summary>
			public virtual unsafe bool AccessTokenRefreshed {
				[global::Android.Runtime.Register ("isAccessTokenRefreshed", "()Z", "GetIsAccessTokenRefreshedHandler")]
				get {
					const string __id = "isAccessTokenRefreshed.()Z";
					try {
						// InvokeVirtualBooleanMethod uses the threshold type to pick the kind of
						// Java call. For an exact Options instance it makes a normal virtual call.
						// For a managed subclass it makes a non-virtual call, so an override that
						// calls the base property reaches Java instead of looping back into
						// itself.
						var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
						return __rm;
					} finally {
					}
				}
				[global::Android.Runtime.Register ("setAccessTokenRefreshed", "(Z)V", "GetSetAccessTokenRefreshed_ZHandler")]
				set {
					const string __id = "setAccessTokenRefreshed.(Z)V";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						// The bool fills the single slot that the (Z)V signature declares and is
						// passed as a Java boolean.
						__args [0] = new JniArgumentValue (value);
						_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
					} finally {
					}
				}
			}

			/// <java-name>
			/// getAccessTokenType
			/// </java-name>
			static Delegate cb_getAccessTokenType;
			/// <summary>
			/// The property is read-only, so this read connector is its only one; it is created
			/// lazily and cached like the others.
			/// </summary>
			static Delegate GetGetAccessTokenTypeHandler ()
			{
				if (cb_getAccessTokenType == null)
					cb_getAccessTokenType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAccessTokenType);
				return cb_getAccessTokenType;
			}

			static IntPtr n_GetAccessTokenType (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Turns the managed result into a new local JNI handle for Java. A null result
				// becomes a zero handle, which Java sees as null.
				return JNIEnv.ToLocalJniHandle (__this.AccessTokenType);
			}

			/// <summary>
			/// Reads the AccessTokenType held by the Java options object. The value is whatever
			/// Java returns, wrapped with ownership of the returned reference.
			/// </summary>
			public virtual unsafe global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType AccessTokenType {
				[global::Android.Runtime.Register ("getAccessTokenType", "()Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;", "GetGetAccessTokenTypeHandler")]
				get {
					const string __id = "getAccessTokenType.()Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <java-name>
			/// getApp
			/// </java-name>
			static Delegate cb_getApp;
			static Delegate GetGetAppHandler ()
			{
				if (cb_getApp == null)
					cb_getApp = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetApp);
				return cb_getApp;
			}

			/// <summary>
			/// Has the same callback shape as n_GetAccessTokenType. It returns whatever
			/// AGConnectInstance the managed App property yields, possibly from an override.
			/// </summary>
			static IntPtr n_GetApp (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.App);
			}

			/// <summary>
			/// Reports only what the Java object holds. The default-instance rule described on
			/// Builder.App is not applied in this getter.
			/// </summary>
			public virtual unsafe global::Galvorio.Agconnect.AGConnectInstance App {
				[global::Android.Runtime.Register ("getApp", "()Lcom/galvorio/agconnect/AGConnectInstance;", "GetGetAppHandler")]
				get {
					const string __id = "getApp.()Lcom/galvorio/agconnect/AGConnectInstance;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.AGConnectInstance> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <java-name>
			/// isClientTokenRefreshed
			/// </java-name>
			static Delegate cb_isClientTokenRefreshed;
			static Delegate GetIsClientTokenRefreshedHandler ()
			{
				if (cb_isClientTokenRefreshed == null)
					cb_isClientTokenRefreshed = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsClientTokenRefreshed);
				return cb_isClientTokenRefreshed;
			}

			/// <summary>
			/// Lets Java reach a managed override of ClientTokenRefreshed, using the same peer
			/// lookup without ownership as n_IsAccessTokenRefreshed.
			/// </summary>
			static bool n_IsClientTokenRefreshed (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return __this.ClientTokenRefreshed;
			}

			/// <java-name>
			/// setClientTokenRefreshed
			/// </java-name>
			static Delegate cb_setClientTokenRefreshed_Z;
			static Delegate GetSetClientTokenRefreshed_ZHandler ()
			{
				if (cb_setClientTokenRefreshed_Z == null)
					cb_setClientTokenRefreshed_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetClientTokenRefreshed_Z);
				return cb_setClientTokenRefreshed_Z;
			}

			static void n_SetClientTokenRefreshed_Z (IntPtr jnienv, IntPtr native__this, bool p0)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.ClientTokenRefreshed = p0;
			}

			/// <summary>
			/// Mirrors AccessTokenRefreshed for the client-token flag, with its own getter and
			/// setter pair and its own connectors.
			/// </summary>
			public virtual unsafe bool ClientTokenRefreshed {
				[global::Android.Runtime.Register ("isClientTokenRefreshed", "()Z", "GetIsClientTokenRefreshedHandler")]
				get {
					const string __id = "isClientTokenRefreshed.()Z";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
						return __rm;
					} finally {
					}
				}
				[global::Android.Runtime.Register ("setClientTokenRefreshed", "(Z)V", "GetSetClientTokenRefreshed_ZHandler")]
				set {
					const string __id = "setClientTokenRefreshed.(Z)V";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue (value);
						_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
					} finally {
					}
				}
			}

			/// <java-name>
			/// getFactory
			/// </java-name>
			static Delegate cb_getFactory;
			static Delegate GetGetFactoryHandler ()
			{
				if (cb_getFactory == null)
					cb_getFactory = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFactory);
				return cb_getFactory;
			}

			static IntPtr n_GetFactory (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.Factory);
			}

			/// <summary>
			/// Returns the AdapterFactory given to Builder.Factory, as the Java object holds it,
			/// wrapped with ownership of the returned reference.
			/// </summary>
			public virtual unsafe global::Galvorio.Agconnect.Https.AdapterFactory Factory {
				[global::Android.Runtime.Register ("getFactory", "()Lcom/galvorio/agconnect/https/Adapter$Factory;", "GetGetFactoryHandler")]
				get {
					const string __id = "getFactory.()Lcom/galvorio/agconnect/https/Adapter$Factory;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Https.AdapterFactory> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <java-name>
			/// isAccessToken
			/// </java-name>
			static Delegate cb_isAccessToken;
			static Delegate GetIsAccessTokenHandler ()
			{
				if (cb_isAccessToken == null)
					cb_isAccessToken = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsAccessToken);
				return cb_isAccessToken;
			}

			/// <summary>
			/// Reads the virtual IsAccessToken property for Java, so a managed subclass can
			/// override the answer.
			/// </summary>
			static bool n_IsAccessToken (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return __this.IsAccessToken;
			}

			/// <summary>
			/// Reports the flag passed to Builder.AccessToken. Unlike AccessTokenRefreshed, it has
			/// no setter, so it can only be set through the Builder.
			/// </summary>
			public virtual unsafe bool IsAccessToken {
				[global::Android.Runtime.Register ("isAccessToken", "()Z", "GetIsAccessTokenHandler")]
				get {
					const string __id = "isAccessToken.()Z";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
						return __rm;
					} finally {
					}
				}
			}

			/// <java-name>
			/// isClientToken
			/// </java-name>
			static Delegate cb_isClientToken;
			static Delegate GetIsClientTokenHandler ()
			{
				if (cb_isClientToken == null)
					cb_isClientToken = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsClientToken);
				return cb_isClientToken;
			}

			static bool n_IsClientToken (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return __this.IsClientToken;
			}

			/// <summary>
			/// The counterpart of IsAccessToken for the flag passed to Builder.ClientToken. It is
			/// also read-only here.
			/// </summary>
			public virtual unsafe bool IsClientToken {
				[global::Android.Runtime.Register ("isClientToken", "()Z", "GetIsClientTokenHandler")]
				get {
					const string __id = "isClientToken.()Z";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
						return __rm;
					} finally {
					}
				}
			}

			/// <java-name>
			/// getThrottle
			/// </java-name>
			static Delegate cb_getThrottle;
			static Delegate GetGetThrottleHandler ()
			{
				if (cb_getThrottle == null)
					cb_getThrottle = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetThrottle);
				return cb_getThrottle;
			}

			static IntPtr n_GetThrottle (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.Throttle);
			}

			/// <summary>
			/// Returns the Throttle nested in RequestThrottle that was passed to Builder.Throttle,
			/// wrapped from the Java getter's result.
			/// </summary>
			public virtual unsafe global::Galvorio.Agconnect.Common.Api.RequestThrottle.Throttle Throttle {
				[global::Android.Runtime.Register ("getThrottle", "()Lcom/galvorio/agconnect/common/api/RequestThrottle$Throttle;", "GetGetThrottleHandler")]
				get {
					const string __id = "getThrottle.()Lcom/galvorio/agconnect/common/api/RequestThrottle$Throttle;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.RequestThrottle.Throttle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <java-name>
			/// getTimeUnit
			/// </java-name>
			static Delegate cb_getTimeUnit;
			static Delegate GetGetTimeUnitHandler ()
			{
				if (cb_getTimeUnit == null)
					cb_getTimeUnit = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetTimeUnit);
				return cb_getTimeUnit;
			}

			static IntPtr n_GetTimeUnit (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.TimeUnit);
			}

			/// <summary>
			/// Returns the TimeUnit passed to Builder.TimeUnit, wrapped like the other
			/// object-valued getters.
			/// </summary>
			public virtual unsafe global::Java.Util.Concurrent.TimeUnit TimeUnit {
				[global::Android.Runtime.Register ("getTimeUnit", "()Ljava/util/concurrent/TimeUnit;", "GetGetTimeUnitHandler")]
				get {
					const string __id = "getTimeUnit.()Ljava/util/concurrent/TimeUnit;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.TimeUnit> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <java-name>
			/// getTimeout
			/// </java-name>
			static Delegate cb_getTimeout;
			static Delegate GetGetTimeoutHandler ()
			{
				if (cb_getTimeout == null)
					cb_getTimeout = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetTimeout);
				return cb_getTimeout;
			}

			/// <summary>
			/// Returns the managed long straight to Java. A primitive needs no handle conversion,
			/// unlike the object-valued callbacks.
			/// </summary>
			static long n_GetTimeout (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Agconnect.Common.Api.BackendService.Options __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return __this.Timeout;
			}

			/// <summary>
			/// Returns the raw 64-bit value from the Java getter. This property does not apply
			/// TimeUnit, so a reader who needs a duration has to read TimeUnit alongside it.
			/// </summary>
			public virtual unsafe long Timeout {
				[global::Android.Runtime.Register ("getTimeout", "()J", "GetGetTimeoutHandler")]
				get {
					const string __id = "getTimeout.()J";
					try {
						// Makes the JNI call that returns a long, matching the ()J signature in
						// the id.
						var __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
						return __rm;
					} finally {
					}
				}
			}

			/// <summary>
			/// Fluent builder for Options. Each setter forwards one value to the Java builder and
			/// returns the Builder that Java returns, so calls chain. For example, new
			/// Builder().AccessToken(true).Timeout(30).Build() yields the Options passed to
			/// SendRequest.
			/// </summary>
			[global::Android.Runtime.Register ("com/galvorio/agconnect/common/api/BackendService$Options$Builder", DoNotGenerateAcw=true)]
			public class Builder : global::Java.Lang.Object {
				/// <summary>
				/// Returns the Java class reference of the nested Builder type, taken from
				/// Builder's own _members.
				/// </summary>
				internal static new IntPtr class_ref {
					get {
						return _members.JniPeerType.PeerReference.Handle;
					}
				}

				[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
				[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
				public override global::Java.Interop.JniPeerMembers JniPeerMembers {
					get { return _members; }
				}

				[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
				[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
				protected override IntPtr ThresholdClass {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
				[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
				protected override global::System.Type ThresholdType {
					get { return _members.ManagedPeerType; }
				}

				/// <summary>
				/// Wraps an existing Java Builder, including the one each fluent setter gets back
				/// from Java.
				/// </summary>
				protected Builder (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

				/// <summary>
				/// Hides the Options table, so Builder's method lookups go to the Java Builder
				/// class.
				/// </summary>
				static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/agconnect/common/api/BackendService$Options$Builder", typeof (Builder));

				[global::Android.Runtime.Register (".ctor", "()V", "")]
				public Builder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
				{
					// Skips creation when Java has already made the object and bound this wrapper,
					// as in BackendService's constructor.
					if (Handle != IntPtr.Zero)
						return;

					// Uses the same three creation steps as BackendService's constructor: start
					// the Java Builder, bind its reference to this wrapper, then finish
					// construction.
					var __ctorResult = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					SetHandle (__ctorResult.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				}
				/// <summary>
				/// <para>Configures whether the configured AccessToken is an mandatory field. </para>
				/// </summary>
				/// <java-name>
				/// accessToken
				/// </java-name>
				static Delegate cb_accessToken_Z;
				/// <summary>
				/// Connector for accessToken(boolean). It lets Java calls reach a managed subclass
				/// override of AccessToken.
				/// </summary>
				static Delegate GetAccessToken_ZHandler ()
				{
					if (cb_accessToken_Z == null)
						cb_accessToken_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_AccessToken_Z);
					return cb_accessToken_Z;
				}

				/// <summary>
				/// Converts the Builder returned by the managed method into a local handle. If an
				/// override returns null, Java receives null.
				/// </summary>
				static IntPtr n_AccessToken_Z (IntPtr jnienv, IntPtr native__this, bool p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.AccessToken (p0));
				}

				/// <summary>
				/// Passes the required flag to the Java builder and wraps the object Java returns.
				/// A chained call therefore continues on whatever Builder Java handed back.
				/// </summary>
				[global::Android.Runtime.Register ("accessToken", "(Z)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;", "GetAccessToken_ZHandler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder AccessToken (bool p0)
				{
					const string __id = "accessToken.(Z)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue (p0);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}

				/// <summary>
				/// <para>Configures the Type of the configured accessToken, which can be mandatory or optional. </para>
				/// </summary>
				/// <java-name>
				/// accessTokenType
				/// </java-name>
				static Delegate cb_accessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_;
				/// <summary>
				/// Connector for the accessTokenType setter. Like the others, it is created on
				/// first request and cached in the static field.
				/// </summary>
				static Delegate GetAccessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_Handler ()
				{
					if (cb_accessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_ == null)
						cb_accessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_AccessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_);
					return cb_accessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_;
				}

				static IntPtr n_AccessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					// Wraps the enum argument without taking ownership, because that reference
					// belongs to Java's calling frame.
					global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType> (native_p0, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.AccessTokenType (p0));
				}

				/// <summary>
				/// Accepts Expect or Must. A null argument is sent to Java as null, and Java
				/// decides how to handle it.
				/// </summary>
				[global::Android.Runtime.Register ("accessTokenType", "(Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;)Lcom/huawe" +
				                                      "i/agconnect/common/api/BackendService$Options$Builder;", "GetAccessTokenType_Lcom_galvorio_agconnect_common_api_BackendService_AccessTokenType_Handler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder AccessTokenType (global::Galvorio.Agconnect.Common.Api.BackendService.AccessTokenType p0)
				{
					const string __id = "accessTokenType.(Lcom/galvorio/agconnect/common/api/BackendService$AccessTokenType;)Lcom/huawe" +
						"i/agconnect/common/api/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						// Null becomes IntPtr.Zero. Otherwise the enum wrapper's handle is passed
						// unchanged.
						__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
						// Keeps the enum wrapper alive until the call returns, so its Java
						// reference stays valid while Java uses it.
						global::System.GC.KeepAlive (p0);
					}
				}

				/// <summary>
				/// <para>Configures the AGCinstance. If it is not set, the default instance is used. </para>
				/// </summary>
				/// <java-name>
				/// app
				/// </java-name>
				static Delegate cb_app_Lcom_galvorio_agconnect_AGConnectInstance_;
				static Delegate GetApp_Lcom_galvorio_agconnect_AGConnectInstance_Handler ()
				{
					if (cb_app_Lcom_galvorio_agconnect_AGConnectInstance_ == null)
						cb_app_Lcom_galvorio_agconnect_AGConnectInstance_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_App_Lcom_galvorio_agconnect_AGConnectInstance_);
					return cb_app_Lcom_galvorio_agconnect_AGConnectInstance_;
				}

				/// <summary>
				/// Java passes the instance argument in native_p0. It is wrapped without ownership
				/// and then given to the virtual App method.
				/// </summary>
				static IntPtr n_App_Lcom_galvorio_agconnect_AGConnectInstance_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					global::Galvorio.Agconnect.AGConnectInstance p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.AGConnectInstance> (native_p0, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.App (p0));
				}

				/// <summary>
				/// Sets which AGConnectInstance the options use. Passing null sends Java null, and
				/// the Java builder decides whether that counts as not set.
				/// </summary>
				[global::Android.Runtime.Register ("app", "(Lcom/galvorio/agconnect/AGConnectInstance;)Lcom/galvorio/agconnect/common/api/B" +
				                                      "ackendService$Options$Builder;", "GetApp_Lcom_galvorio_agconnect_AGConnectInstance_Handler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder App (global::Galvorio.Agconnect.AGConnectInstance p0)
				{
					const string __id = "app.(Lcom/galvorio/agconnect/AGConnectInstance;)Lcom/galvorio/agconnect/common/api/B" +
						"ackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
						// Keeps the AGConnectInstance wrapper reachable until Java has finished
						// with its handle.
						global::System.GC.KeepAlive (p0);
					}
				}

				/// <summary>
				/// <para>Builds BackendService.Options. </para>
				/// </summary>
				/// <java-name>
				/// build
				/// </java-name>
				static Delegate cb_build;
				/// <summary>
				/// Connector for build(). It lets a managed subclass override Build and still be
				/// called from Java.
				/// </summary>
				static Delegate GetBuildHandler ()
				{
					if (cb_build == null)
						cb_build = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Build);
					return cb_build;
				}

				static IntPtr n_Build (IntPtr jnienv, IntPtr native__this)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Build ());
				}

				/// <summary>
				/// Asks the Java builder for the finished Options and wraps the result with
				/// ownership of the returned reference. Setters not called beforehand leave those
				/// settings to the Java builder.
				/// </summary>
				[global::Android.Runtime.Register ("build", "()Lcom/galvorio/agconnect/common/api/BackendService$Options;", "GetBuildHandler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options Build ()
				{
					const string __id = "build.()Lcom/galvorio/agconnect/common/api/BackendService$Options;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}

				/// <summary>
				/// <para>Configures whether the configured clientToken is an mandatory field. </para>
				/// </summary>
				/// <java-name>
				/// clientToken
				/// </java-name>
				static Delegate cb_clientToken_Z;
				static Delegate GetClientToken_ZHandler ()
				{
					if (cb_clientToken_Z == null)
						cb_clientToken_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_ClientToken_Z);
					return cb_clientToken_Z;
				}

				/// <summary>
				/// The boolean arrives as a plain value. Only the this-reference needs a managed
				/// peer lookup.
				/// </summary>
				static IntPtr n_ClientToken_Z (IntPtr jnienv, IntPtr native__this, bool p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.ClientToken (p0));
				}

				/// <summary>
				/// Passes whether a client token is required, mirroring AccessToken(bool), and
				/// returns the Builder from Java for chaining.
				/// </summary>
				[global::Android.Runtime.Register ("clientToken", "(Z)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;", "GetClientToken_ZHandler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder ClientToken (bool p0)
				{
					const string __id = "clientToken.(Z)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue (p0);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}

				/// <summary>
				/// <para>Sets the component factory. </para>
				/// </summary>
				/// <java-name>
				/// factory
				/// </java-name>
				static Delegate cb_factory_Lcom_galvorio_agconnect_https_Adapter_Factory_;
				static Delegate GetFactory_Lcom_galvorio_agconnect_https_Adapter_Factory_Handler ()
				{
					if (cb_factory_Lcom_galvorio_agconnect_https_Adapter_Factory_ == null)
						cb_factory_Lcom_galvorio_agconnect_https_Adapter_Factory_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Factory_Lcom_galvorio_agconnect_https_Adapter_Factory_);
					return cb_factory_Lcom_galvorio_agconnect_https_Adapter_Factory_;
				}

				/// <summary>
				/// Wraps the factory argument without ownership before handing it to the virtual
				/// Factory method.
				/// </summary>
				static IntPtr n_Factory_Lcom_galvorio_agconnect_https_Adapter_Factory_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					global::Galvorio.Agconnect.Https.AdapterFactory p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Https.AdapterFactory> (native_p0, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Factory (p0));
				}

				/// <summary>
				/// Supplies the AdapterFactory that Options.Factory later reports. Null is passed
				/// to Java as null.
				/// </summary>
				[global::Android.Runtime.Register ("factory", "(Lcom/galvorio/agconnect/https/Adapter$Factory;)Lcom/galvorio/agconnect/common/a" +
				                                      "pi/BackendService$Options$Builder;", "GetFactory_Lcom_galvorio_agconnect_https_Adapter_Factory_Handler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder Factory (global::Galvorio.Agconnect.Https.AdapterFactory p0)
				{
					const string __id = "factory.(Lcom/galvorio/agconnect/https/Adapter$Factory;)Lcom/galvorio/agconnect/common/a" +
						"pi/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
						// Keeps the factory wrapper alive for the duration of the Java call.
						global::System.GC.KeepAlive (p0);
					}
				}

				/// <summary>
				/// <para>Sets the throttle. </para>
				/// </summary>
				/// <java-name>
				/// throttle
				/// </java-name>
				static Delegate cb_throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_;
				static Delegate GetThrottle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_Handler ()
				{
					if (cb_throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_ == null)
						cb_throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_);
					return cb_throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_;
				}

				/// <summary>
				/// Wraps the incoming Throttle without ownership, then calls the virtual Throttle
				/// method so an override receives it.
				/// </summary>
				static IntPtr n_Throttle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					global::Galvorio.Agconnect.Common.Api.RequestThrottle.Throttle p0 = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.RequestThrottle.Throttle> (native_p0, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Throttle (p0));
				}

				/// <summary>
				/// Sets the Throttle that Options.Throttle later returns for requests made with
				/// these options.
				/// </summary>
				[global::Android.Runtime.Register ("throttle", "(Lcom/galvorio/agconnect/common/api/RequestThrottle$Throttle;)Lcom/galvorio/agconn" +
				                                      "ect/common/api/BackendService$Options$Builder;", "GetThrottle_Lcom_galvorio_agconnect_common_api_RequestThrottle_Throttle_Handler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder Throttle (global::Galvorio.Agconnect.Common.Api.RequestThrottle.Throttle p0)
				{
					const string __id = "throttle.(Lcom/galvorio/agconnect/common/api/RequestThrottle$Throttle;)Lcom/galvorio/agconn" +
						"ect/common/api/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
						// Keeps the Throttle wrapper reachable until the call returns.
						global::System.GC.KeepAlive (p0);
					}
				}

				/// <summary>
				/// <para>Sets the time unit. </para>
				/// </summary>
				/// <java-name>
				/// timeUnit
				/// </java-name>
				static Delegate cb_timeUnit_Ljava_util_concurrent_TimeUnit_;
				static Delegate GetTimeUnit_Ljava_util_concurrent_TimeUnit_Handler ()
				{
					if (cb_timeUnit_Ljava_util_concurrent_TimeUnit_ == null)
						cb_timeUnit_Ljava_util_concurrent_TimeUnit_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_TimeUnit_Ljava_util_concurrent_TimeUnit_);
					return cb_timeUnit_Ljava_util_concurrent_TimeUnit_;
				}

				/// <summary>
				/// Wraps the incoming TimeUnit without ownership before calling the virtual
				/// TimeUnit method.
				/// </summary>
				static IntPtr n_TimeUnit_Ljava_util_concurrent_TimeUnit_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					global::Java.Util.Concurrent.TimeUnit p0 = global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.TimeUnit> (native_p0, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.TimeUnit (p0));
				}

				/// <summary>
				/// Sets the unit that Options.TimeUnit reports. It expects a Java TimeUnit constant
				/// such as Java.Util.Concurrent.TimeUnit.Seconds.
				/// </summary>
				[global::Android.Runtime.Register ("timeUnit", "(Ljava/util/concurrent/TimeUnit;)Lcom/galvorio/agconnect/common/api/BackendS" +
				                                      "ervice$Options$Builder;", "GetTimeUnit_Ljava_util_concurrent_TimeUnit_Handler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder TimeUnit (global::Java.Util.Concurrent.TimeUnit p0)
				{
					const string __id = "timeUnit.(Ljava/util/concurrent/TimeUnit;)Lcom/galvorio/agconnect/common/api/BackendS" +
						"ervice$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
						// Keeps the TimeUnit wrapper alive until Java has finished with its
						// handle.
						global::System.GC.KeepAlive (p0);
					}
				}

				/// <summary>
				/// <para>Sets the request timeout. </para>
				/// </summary>
				/// <java-name>
				/// timeout
				/// </java-name>
				static Delegate cb_timeout_J;
				static Delegate GetTimeout_JHandler ()
				{
					if (cb_timeout_J == null)
						cb_timeout_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_L) n_Timeout_J);
					return cb_timeout_J;
				}

				/// <summary>
				/// Java passes the timeout as a long in p0. It reaches the virtual Timeout method
				/// unchanged.
				/// </summary>
				static IntPtr n_Timeout_J (IntPtr jnienv, IntPtr native__this, long p0)
				{
					global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder __this = global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Timeout (p0));
				}

				/// <summary>
				/// Sets the raw timeout that Options.Timeout reads back. For example,
				/// Timeout(30).TimeUnit(TimeUnit.Seconds) stores 30 and the unit as two separate
				/// settings, and this method multiplies nothing.
				/// </summary>
				[global::Android.Runtime.Register ("timeout", "(J)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;", "GetTimeout_JHandler")]
				public unsafe virtual global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder Timeout (long p0)
				{
					const string __id = "timeout.(J)Lcom/galvorio/agconnect/common/api/BackendService$Options$Builder;";
					try {
						JniArgumentValue* __args = stackalloc JniArgumentValue [1];
						// A long needs no null check and no KeepAlive. It is passed by value in
						// the single slot that the (J) signature declares.
						__args [0] = new JniArgumentValue (p0);
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
						return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Common.Api.BackendService.Options.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}

			}

		}

	}
}

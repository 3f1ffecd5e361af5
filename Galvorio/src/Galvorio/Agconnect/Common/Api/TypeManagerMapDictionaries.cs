/*
 * Exposes a Java string-encryption class to C# as a managed peer. Each public member forwards to
 * the Java method with the same JNI name and signature through the shared _members table. Each
 * static n_ method is the path back into C# when Java calls a method that a managed subclass
 * overrides. The Get...Handler methods named in the Register attributes build those callbacks on
 * first use and cache them in static fields. Strings cross the boundary as JNI local references:
 * returned references are converted and released, and argument references are created and then
 * deleted once the call returns.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Agconnect.Common.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.agconnect.common.api']"
	[global::Android.Runtime.RegisterAttribute ("com/galvorio/agconnect/common/api/AgcCrypto", DoNotGenerateAcw=true)]
	public class AgcCrypto : global::Java.Lang.Object, global::Galvorio.Agconnect.Datastore.Annotation.ICrypto {
		/// <summary>
		/// Wraps an existing Java object; transfer tells the base class whether to take over the
		/// given reference or leave it with the caller.
		/// </summary>
		protected AgcCrypto (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a new Java instance through the no-argument constructor and binds this managed
		/// object to it.
		/// </summary>
		[Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe AgcCrypto ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Handle is already set when Java created the object first and is now building its
			// managed peer; creating a second Java instance here would leave one of the two
			// unbound.
			if (Handle != IntPtr.Zero)
				return;

			// Passing GetType() lets a managed subclass get its own Java class. Start and Finish
			// bracket SetHandle, so the peer is attached before construction completes.
			global::Java.Interop.JniObjectReference activationRef = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef hands the local reference to this object, which keeps its own
			// reference and releases the local one.
			SetHandle (activationRef.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Callback for getKey, created once and held in a static field so the delegate stays
		/// reachable while Java can call through it.
		/// </summary>
		static Delegate cb_getKey;

		/// <summary>
		/// Named in the Register attribute on Key; the runtime asks for it when a managed subclass
		/// overrides Key and Java needs an entry point.
		/// </summary>
		static Delegate GetGetKeyHandler ()
		{
			if (cb_getKey == null)
				cb_getKey = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetKey));
			return cb_getKey;
		}

		/// <summary>
		/// Java's way into the managed Key getter: it finds the peer for the Java this, reads Key
		/// so that any override runs, and returns a new JNI string.
		/// </summary>
		static IntPtr n_GetKey (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because the reference belongs to the JNI caller and must not be
			// released here.
			var __this = global::Java.Lang.Object.GetObject<AgcCrypto> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return Android.Runtime.JNIEnv.NewString (__this.Key);
		}

		/// <summary>
		/// Calls Java getKey virtually, so a Java-side override is honoured; the returned local
		/// reference is released after conversion.
		/// </summary>
		public virtual unsafe string Key {
			[Android.Runtime.Register ("getKey", "()Ljava/lang/String;", "GetGetKeyHandler")]
			get { return Android.Runtime.JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getKey.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		static Delegate cb_getKeyV2;

		static Delegate GetGetKeyV2Handler ()
		{
			if (cb_getKeyV2 == null)
				cb_getKeyV2 = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetKeyV2));
			return cb_getKeyV2;
		}

		/// <summary>
		/// Same path as n_GetKey, for KeyV2.
		/// </summary>
		static IntPtr n_GetKeyV2 (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<AgcCrypto> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return Android.Runtime.JNIEnv.NewString (__this.KeyV2);
		}

		public virtual unsafe string KeyV2 {
			[Android.Runtime.Register ("getKeyV2", "()Ljava/lang/String;", "GetGetKeyV2Handler")]
			get { return Android.Runtime.JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getKeyV2.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
		}

		static Delegate cb_decrypt_Ljava_lang_String_;

		static Delegate GetDecrypt_Ljava_lang_String_Handler ()
		{
			if (cb_decrypt_Ljava_lang_String_ == null)
				cb_decrypt_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_Decrypt_Ljava_lang_String_));
			return cb_decrypt_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the Java argument into a managed string, passes it to the possibly overridden
		/// Decrypt, and returns the result as a new JNI string.
		/// </summary>
		static IntPtr n_Decrypt_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<AgcCrypto> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return Android.Runtime.JNIEnv.NewString (__this.Decrypt (p0));
		}

		/// <summary>
		/// Calls Java decrypt(String) on this object and returns its result as a managed string.
		/// </summary>
		[Android.Runtime.Register ("decrypt", "(Ljava/lang/String;)Ljava/lang/String;", "GetDecrypt_Ljava_lang_String_Handler")]
		public virtual unsafe string Decrypt (string p0)
		{
			// The finally block deletes this argument reference whether the Java call returns or
			// throws, so repeated calls do not accumulate local references.
			IntPtr native_p0 = Android.Runtime.JNIEnv.NewString (p0);
				const string __id = "decrypt.(Ljava/lang/String;)Ljava/lang/String;";
				try {
					// One argument slot on the stack, matching the single String parameter in the
					// signature.
					var __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_p0);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					// TransferLocalRef lets GetString release the result reference after copying
					// it.
					return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
				}
		}

		static Delegate cb_encrypt_Ljava_lang_String_;

		static Delegate GetEncrypt_Ljava_lang_String_Handler ()
		{
			if (cb_encrypt_Ljava_lang_String_ == null)
				cb_encrypt_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_L (n_Encrypt_Ljava_lang_String_));
			return cb_encrypt_Ljava_lang_String_;
		}

		/// <summary>
		/// Built the same way as n_Decrypt_Ljava_lang_String_, routing to Encrypt.
		/// </summary>
		static IntPtr n_Encrypt_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<AgcCrypto> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = Android.Runtime.JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return Android.Runtime.JNIEnv.NewString (__this.Encrypt (p0));
		}

		/// <summary>
		/// Calls Java encrypt(String); the argument reference is handled exactly as in Decrypt.
		/// </summary>
		[Android.Runtime.Register ("encrypt", "(Ljava/lang/String;)Ljava/lang/String;", "GetEncrypt_Ljava_lang_String_Handler")]
		public virtual unsafe string Encrypt (string p0)
		{
			IntPtr native_p0 = Android.Runtime.JNIEnv.NewString (p0);
				const string __id = "encrypt.(Ljava/lang/String;)Ljava/lang/String;";
				try {
					var __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_p0);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return Android.Runtime.JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
				}
		}

		/// <summary>
		/// Static call, so no instance is needed; the result is wrapped as an ICrypto peer that
		/// owns the returned reference.
		/// </summary>
		[Android.Runtime.Register ("get", "()Lcom/galvorio/agconnect/datastore/annotation/ICrypto;", "")]
		public static unsafe global::Galvorio.Agconnect.Datastore.Annotation.ICrypto Get ()
		{
				const string __id = "get.()Lcom/galvorio/agconnect/datastore/annotation/ICrypto;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return global::Java.Lang.Object.GetObject<global::Galvorio.Agconnect.Datastore.Annotation.ICrypto> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Pairs the JNI class name with the managed type and resolves methods from the
		/// "name.signature" keys used above; every call in this class goes through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/agconnect/common/api/AgcCrypto", typeof (AgcCrypto));

		/// <summary>
		/// Gives the base Java.Lang.Object this class's member table, so inherited calls resolve
		/// against this Java class.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA5393:Do not use unsafe DLL import search path", Justification = "Type is not public API.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Java class handle for this binding level, taken from the same member table as
		/// ThresholdType.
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
		/// Managed type matching ThresholdClass, so both describe the same level.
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

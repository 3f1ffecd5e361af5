/*
 * Exposes the Java enum CipherType to C# as a managed peer: each static property reads the
 * matching Java static field over JNI and wraps the handle it returns, while ValueOf and Values
 * call the enum's own static Java methods. Every member resolves its field, method or class handle
 * through the shared static _members table, so the JNI class path given to it must match the Java
 * class exactly.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Framework.Config {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.config']/class[@name='CipherType']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/config/CipherType", DoNotGenerateAcw=true)]
	public sealed partial class CipherType : global::Java.Lang.Enum {

		/// <summary>
		/// Each read does a fresh JNI static-field lookup, keyed by the field name joined to its
		/// JNI type descriptor, and wraps the result; TransferLocalRef hands the local reference to
		/// the wrapper so it is not left dangling.
		/// </summary>
		[Register ("AESCBC")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType Aescbc {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType> (_members.StaticFields.GetObjectValue ("AESCBC.Lcom/galvorio/torrelio/analytics/framework/config/CipherType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("AESGCM")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType Aesgcm {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType> (_members.StaticFields.GetObjectValue ("AESGCM.Lcom/galvorio/torrelio/analytics/framework/config/CipherType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// The new modifier hides the base class_ref, so binding code in this assembly gets this
		/// enum's JNI class handle rather than that of Java.Lang.Enum.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// The threshold members tell the base Java.Lang.Object which Java class and managed
			// type mark this binding level, both taken from _members.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Internal, so callers outside this assembly obtain instances only through the static
		/// properties, ValueOf or Values.
		/// </summary>
		internal CipherType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Binds the JNI class path to this managed type; every property and method above goes
		/// through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/framework/config/CipherType", typeof (CipherType));


		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.config']/class[@name='CipherType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/CipherType;", "")]
		public static unsafe global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType ValueOf (string p0)
		{
			// The managed string becomes a Java local reference, released in the finally block
			// even when the call throws, so repeated lookups do not pile up local references.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// A name that is not one of the constants, such as "AES" instead of "AESCBC",
				// makes the Java valueOf throw, and the error reaches the C# caller as an
				// exception.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/CipherType;", __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.config']/class[@name='CipherType']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/galvorio/torrelio/analytics/framework/config/CipherType;", "")]
		public static unsafe global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType[] Values ()
		{
			const string __id = "values.()[Lcom/galvorio/torrelio/analytics/framework/config/CipherType;";
			try {
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			// GetArray copies the returned Java array into a managed CipherType array and takes
			// over the local reference to it.
			return (global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Galvorio.Torrelio.Analytics.Framework.Config.CipherType));
			} finally {
			}
		}

	}
}

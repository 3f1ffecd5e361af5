/*
 * Wraps the Java enum IStoragePolicy$PolicyType for C#, offering five of its constants as static
 * properties plus the enum's ValueOf and Values. The $ in the JNI class path marks PolicyType as
 * nested inside IStoragePolicy, while the C# name flattens that nesting into
 * StoragePolicyPolicyType. Each property and method finds its Java field or method through the
 * static _members table, so none of them works unless that class path matches the Java side.
 * Instances always originate in Java; code outside this assembly cannot construct one.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Framework.Policy {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.policy']/class[@name='IStoragePolicy.PolicyType']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType", DoNotGenerateAcw=true)]
	public sealed partial class StoragePolicyPolicyType : global::Java.Lang.Enum {
		/// <summary>
		/// Reads the NETWORK static field over JNI on every access; the lookup key joins the Java
		/// field name to its type descriptor, which uses the nested $ form of the class name.
		/// </summary>
		[Register ("NETWORK")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType Network {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (_members.StaticFields.GetObjectValue ("NETWORK.Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// As with Network, the local reference from the field read passes to the new wrapper
		/// through TransferLocalRef.
		/// </summary>
		[Register ("PARAMS")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType Params {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (_members.StaticFields.GetObjectValue ("PARAMS.Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// The constant name must match the Java field as registered; a mismatch in the Register
		/// string or the lookup key fails only at runtime, when the property is first read, not at
		/// compile time.
		/// </summary>
		[Register ("STORAGECYCLY")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType Storagecycly {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (_members.StaticFields.GetObjectValue ("STORAGECYCLY.Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// A constant added on the Java side has no property here until one is written, though
		/// Values still returns it, since Java's values() lists every constant.
		/// </summary>
		[Register ("STORAGELENGTH")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType Storagelength {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (_members.StaticFields.GetObjectValue ("STORAGELENGTH.Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		[Register ("STORAGESIZE")]
		public static global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType Storagesize {
			get {
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (_members.StaticFields.GetObjectValue ("STORAGESIZE.Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Hides the inherited class_ref so binding code in this assembly gets the JNI handle of
		/// the nested PolicyType class.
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
			// Lets the base Java.Lang.Object identify this Java class as the boundary of the
			// binding, using the handle held by _members.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			// The managed counterpart of ThresholdClass, returning the type this binding was
			// registered with.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Called by the runtime when it wraps a Java reference; transfer says whether the wrapper
		/// takes ownership of that reference.
		/// </summary>
		internal StoragePolicyPolicyType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Pairs the nested Java class path with this managed type; a wrong path breaks every
		/// member at its first use.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType", typeof (StoragePolicyPolicyType));


		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.policy']/class[@name='IStoragePolicy.PolicyType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;", "")]
		public static unsafe global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType ValueOf (string p0)
		{
			// Converts the managed name into a Java string local reference that the finally block
			// always deletes, including when valueOf throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Java's valueOf matches names exactly and case-sensitively, so "network" fails
				// while "NETWORK" returns the same constant as the Network property.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;", __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework.policy']/class[@name='IStoragePolicy.PolicyType']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;", "")]
		public static unsafe global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType[] Values ()
		{
			const string __id = "values.()[Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy$PolicyType;";
			try {
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			// Converts the Java array returned by values() into a managed array of wrappers,
			// taking ownership of the array's local reference.
			return (global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Galvorio.Torrelio.Analytics.Framework.Policy.StoragePolicyPolicyType));
			} finally {
			}
		}

	}
}

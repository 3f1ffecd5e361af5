/*
 * Exposes a Java enum nested in ITransportHandler to managed code, with its TLS1_2 and TLS1_3
 * constants, its getProtocol value, and the enum's static valueOf and values methods. Every member
 * reaches Java through the shared _members table, which is keyed by the enum's JNI name. Each call
 * crosses JNI when it is made, and results are not cached. Returned Java references are taken over
 * as local references and wrapped in managed peers.
 */
using Android.Runtime;
using Java.Interop;
using System;
using System.ComponentModel;

namespace Galvorio.Torrelio.Analytics.Core.Transport {
	[Register ("com/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols", DoNotGenerateAcw=true)]
	public sealed class TransportHandlerProtocols : Java.Lang.Enum {
		/// <summary>
		/// Holds the JNI class and member lookups used by every call in this class. Its type name
		/// must match the Register attribute and the entry in the registration table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols", typeof (TransportHandlerProtocols));

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The interop runtime uses this constructor to wrap an existing Java reference, and
		/// transfer tells whether the wrapper takes over that reference.
		/// </summary>
		internal TransportHandlerProtocols (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
		[Register ("TLS1_2")]
		public static TransportHandlerProtocols Tls12
		{
			// The field is read on every access. The string is the field name plus its JNI type
			// descriptor, so a renamed Java constant fails only at run time.
			get { return GetObject<TransportHandlerProtocols>(_members.StaticFields.GetObjectValue("TLS1_2.Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;").Handle, JniHandleOwnership.TransferLocalRef); }
		}


		[Register ("TLS1_3")]
		public static TransportHandlerProtocols Tls13
		{
			get { return GetObject<TransportHandlerProtocols>(_members.StaticFields.GetObjectValue("TLS1_3.Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		public unsafe string Protocol {
			[Register ("getProtocol", "()Ljava/lang/String;", "")]
			get {
				// Calls getProtocol without virtual dispatch, converts the returned Java string,
				// and releases its local reference.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeNonvirtualObjectMethod ("getProtocol.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("valueOf", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;", "")]
		public static unsafe TransportHandlerProtocols ValueOf (string p0)
		{
			// The managed string is copied into a new Java string local reference. The finally
			// block deletes it even when valueOf throws, for example for a name that is not one of
			// the constants.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;", __args);
				return global::Java.Lang.Object.GetObject<TransportHandlerProtocols> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		[Register ("values", "()[Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;", "")]
		public static unsafe TransportHandlerProtocols[] Values ()
		{
			// The argument pointer is null because values takes no arguments. The returned Java
			// array is converted into a managed array of peers.
			return (TransportHandlerProtocols[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (TransportHandlerProtocols));
		}
	}
}

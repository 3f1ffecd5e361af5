/*
 * Exposes one Java RSA helper class and two Java interfaces, for storage and transport, to C#
 * through JNI. Each static method on RsaCipher turns its managed arguments into JNI references and
 * calls the matching static Java method through the shared _members table, keyed by name and JNI
 * signature. It then converts the returned reference into a string, a byte array or a key, and
 * afterwards copies arrays back and releases its local references. GetPrivateKey returns the
 * IPrivateKey that the key-taking Decrypt overload accepts. IStorageHandler and ITransportHandler
 * only declare Java methods, and their Register attributes bind each one to a Java name, a JNI
 * signature and an invoker handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Runtime;
using System.Collections;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Core.Crypto {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']"
	[global::Android.Runtime.RegisterAttribute ("com/galvorio/torrelio/analytics/core/crypto/RsaCipher", DoNotGenerateAcw=true)]
	public class RsaCipher : global::Java.Lang.Object {
		/// <summary>
		/// JNI class handle of the Java RsaCipher type. It is read from the shared peer-members
		/// table, so no class lookup happens on each access.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Every instance returns the same static _members, so method lookups made through any
		/// RsaCipher instance share one table.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Required to satisfy the API Surface.")]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report the Java class and the managed type that this
		/// wrapper level is bound to. The Java.Lang.Object base compares them with an instance's
		/// actual type.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Required to satisfy the API Surface.")]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Required to satisfy the API Surface.")]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			// ManagedPeerType is typeof(RsaCipher), as set where _members is built. So even an
			// instance of a managed subclass reports RsaCipher here, not its own type.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists, without creating a new Java object. The
		/// transfer value says whether this wrapper takes over that reference or leaves it owned by
		/// the caller.
		/// </summary>
		protected RsaCipher (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// This Java class path must match the Java type exactly. Every class handle and every
		/// member lookup in this class resolves through this one table.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/torrelio/analytics/core/crypto/RsaCipher", typeof (RsaCipher));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']/constructor[@name='RsaCipher' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe RsaCipher () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means a Java object already backs this instance, so the constructor
			// returns without creating a second one.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;
		
			// The runtime type is passed instead of typeof(RsaCipher), so a managed subclass is
			// created as its own Java type. The "()V" signature selects the Java no-argument
			// constructor.
			global::Java.Interop.JniObjectReference native__this = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
			// The new local reference is handed to this instance. Setting the handle before
			// FinishCreateInstance matters, because that step must act on this same object.
			SetHandle (native__this.Handle, JniHandleOwnership.TransferLocalRef);
			// Completes construction with the same "()V" signature used to start it. The two
			// signatures must stay identical.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']/method[@name='decrypt' and count(parameter)=2 and parameter[1][@type='byte[]'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("decrypt", "([BLjava/lang/String;)Ljava/lang/String;", "")]
		public unsafe static string Decrypt (byte[] p0, string p1)
		{
			// Copies the managed bytes into a new Java array and the string into a new Java
			// string. Both are local references, and the finally block releases them.
			var __p0 = JNIEnv.NewArray (p0);
			var __p1 = JNIEnv.NewString (p1);
			try {
				// The arguments are held on the stack rather than the heap. There are two slots,
				// in the same order as the parameters of the JNI signature.
				var __a = stackalloc JniArgumentValue [2];
				__a [0] = new JniArgumentValue (__p0);
				__a [1] = new JniArgumentValue (__p1);
				// The lookup key joins the Java method name with its JNI signature, so it selects
				// the (byte[], String) overload of decrypt and not the (byte[], PrivateKey) one.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("decrypt.([BLjava/lang/String;)Ljava/lang/String;", __a);
				// TransferLocalRef hands the returned local reference to the conversion, which
				// reads the Java string into a C# string and releases the reference.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs even when the Java call throws. The Java array's contents are copied back
				// into p0, so any change the Java side made to its argument shows in the caller's
				// array. When p0 is null, there is no array to copy back or release.
				if (p0 != null) {
					JNIEnv.CopyArray (__p0, p0);
					JNIEnv.DeleteLocalRef (__p0);
				}
				// The Java string is released in every case, because it was created before the try
				// block began.
				JNIEnv.DeleteLocalRef (__p1);
				// Keeps p0 reachable until both the Java call and the copy-back have finished.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']/method[@name='decrypt' and count(parameter)=2 and parameter[1][@type='byte[]'] and parameter[2][@type='java.security.PrivateKey']]"
		[global::Android.Runtime.Register ("decrypt", "([BLjava/security/PrivateKey;)[B", "")]
		public unsafe static byte[] Decrypt (byte[] p0, global::Java.Security.IPrivateKey p1)
		{
			// Only the byte argument needs a new Java array. The key is already a Java object.
			var __p0 = JNIEnv.NewArray (p0);
			try {
				var __a = stackalloc JniArgumentValue [2];
				__a [0] = new JniArgumentValue (__p0);
				// A null key is passed as a null JNI reference. Otherwise the handle of the Java
				// object behind the managed peer is passed itself, not a copy of the key.
				__a [1] = new JniArgumentValue (p1 is null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
				// The key in this lookup ends in ")[B", so the Java method returns a byte array
				// and not a string.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("decrypt.([BLjava/security/PrivateKey;)[B", __a);
				// The returned Java byte array is converted into a managed byte[], and the
				// conversion releases the local reference.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				// Copy-back and release follow the same rules as in the string overload. A null p0
				// skips both.
				if (p0 != null) {
					JNIEnv.CopyArray (__p0, p0);
					JNIEnv.DeleteLocalRef (__p0);
				}
				global::System.GC.KeepAlive (p0);
				// Keeps the key's managed peer alive, so the Java handle read from it before the
				// call stays valid while Java is using it.
				global::System.GC.KeepAlive (p1);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']/method[@name='encrypt' and count(parameter)=2 and parameter[1][@type='byte[]'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("encrypt", "([BLjava/lang/String;)Ljava/lang/String;", "")]
		public unsafe static string Encrypt (byte[] p0, string p1)
		{
			// Uses the same conversion and cleanup steps as the string Decrypt overload. Only the
			// Java method name in the lookup key differs.
			var __p0 = JNIEnv.NewArray (p0);
			var __p1 = JNIEnv.NewString (p1);
			try {
				var __a = stackalloc JniArgumentValue [2];
				__a [0] = new JniArgumentValue (__p0);
				__a [1] = new JniArgumentValue (__p1);
				// The signature is the same as for the string decrypt, so the name "encrypt" at
				// the front of the key is the only thing that tells the two calls apart.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("encrypt.([BLjava/lang/String;)Ljava/lang/String;", __a);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				if (p0 != null) {
					JNIEnv.CopyArray (__p0, p0);
					JNIEnv.DeleteLocalRef (__p0);
				}
				// Releases the Java string made from p1. Like p0's array, it was created before
				// the try block, so it is freed even if the call fails.
				JNIEnv.DeleteLocalRef (__p1);
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.crypto']/class[@name='RsaCipher']/method[@name='getPrivateKey' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[global::Android.Runtime.Register ("getPrivateKey", "([B)Ljava/security/PrivateKey;", "")]
		public unsafe static global::Java.Security.IPrivateKey GetPrivateKey (byte[] p0)
		{
			// The key bytes are copied into a new Java array, which is the only argument of the
			// one-slot call below.
			var __p0 = JNIEnv.NewArray (p0);
			try {
				var __a = stackalloc JniArgumentValue [1];
				__a [0] = new JniArgumentValue (__p0);
				// The Java method returns a java.security.PrivateKey reference, as the
				// ")Ljava/security/PrivateKey;" part of the key states.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getPrivateKey.([B)Ljava/security/PrivateKey;", __a);
				// GetObject wraps the returned reference as an IPrivateKey peer and takes over the
				// local reference. The result can be passed straight to the Decrypt overload that
				// takes a key.
				return global::Java.Lang.Object.GetObject<global::Java.Security.IPrivateKey> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Any change the Java side made to the array is copied back into the caller's p0
				// before the Java array is released.
				if (p0 != null) {
					JNIEnv.CopyArray (__p0, p0);
					JNIEnv.DeleteLocalRef (__p0);
				}
				// Keeps p0 reachable until the call and the copy-back have both completed.
				global::System.GC.KeepAlive (p0);
			}
		}
	}
}

namespace Galvorio.Torrelio.Analytics.Core.Storage {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']"
	[Register ("com/galvorio/torrelio/analytics/core/storage/IStorageHandler", "", "Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker")]
	public interface IStorageHandler : IJavaObject, IDisposable, IJavaPeerable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='deleteAll' and count(parameter)=0]"
		[Register ("deleteAll", "()V", "GetDeleteAllHandler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void DeleteAll ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='deleteByTag' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("deleteByTag", "(Ljava/lang/String;)V", "GetDeleteByTag_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void DeleteByTag (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='deleteByTagType' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[Register ("deleteByTagType", "(Ljava/lang/String;Ljava/lang/String;)V", "GetDeleteByTagType_Ljava_lang_String_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void DeleteByTagType (string p0, string p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='deleteEvents' and count(parameter)=1 and parameter[1][@type='java.util.List&lt;com.galvorio.torrelio.analytics.core.storage.Event&gt;']]"
		[Register ("deleteEvents", "(Ljava/util/List;)V", "GetDeleteEvents_Ljava_util_List_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void DeleteEvents (IList<Galvorio.Torrelio.Analytics.Core.Storage.Event> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='insert' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.core.storage.Event']]"
		[Register ("insert", "(Lcom/galvorio/torrelio/analytics/core/storage/Event;)J", "GetInsert_Lcom_galvorio_torrelio_analytics_core_storage_Event_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		long Insert (Galvorio.Torrelio.Analytics.Core.Storage.Event p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='insertEx' and count(parameter)=1 and parameter[1][@type='java.util.List&lt;com.galvorio.torrelio.analytics.core.storage.Event&gt;']]"
		[Register ("insertEx", "(Ljava/util/List;)V", "GetInsertEx_Ljava_util_List_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void InsertEx (IList<Galvorio.Torrelio.Analytics.Core.Storage.Event> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='readBySql' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("readBySql", "(Ljava/lang/String;)Ljava/util/List;", "GetReadBySql_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		IList<Galvorio.Torrelio.Analytics.Core.Storage.Event> ReadBySql (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='readEvents' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("readEvents", "(Ljava/lang/String;)Ljava/util/List;", "GetReadEvents_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		IList<Galvorio.Torrelio.Analytics.Core.Storage.Event> ReadEvents (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.storage']/interface[@name='IStorageHandler']/method[@name='readEvents' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[Register ("readEvents", "(Ljava/lang/String;Ljava/lang/String;)Ljava/util/List;", "GetReadEvents_Ljava_lang_String_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		IList<Galvorio.Torrelio.Analytics.Core.Storage.Event> ReadEvents (string p0, string p1);

	}
}

namespace Galvorio.Torrelio.Analytics.Core.Transport {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']"
	[Register ("com/galvorio/torrelio/analytics/core/transport/ITransportHandler", "", "Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker")]
	public interface ITransportHandler : IJavaObject, IDisposable, IJavaPeerable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='execute' and count(parameter)=0]"
		[Register ("execute", "()Lcom/galvorio/torrelio/analytics/core/transport/net/Response;", "GetExecuteHandler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		Galvorio.Torrelio.Analytics.Core.Transport.Net.Response Execute ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='execute' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.core.transport.CallbackListener']]"
		[Register ("execute", "(Lcom/galvorio/torrelio/analytics/core/transport/CallbackListener;)V", "GetExecute_Lcom_galvorio_torrelio_analytics_core_transport_CallbackListener_Handler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void Execute (Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListener p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='setHttpHeaders' and count(parameter)=1 and parameter[1][@type='java.util.Map&lt;java.lang.String, java.lang.String&gt;']]"
		[Register ("setHttpHeaders", "(Ljava/util/Map;)V", "GetSetHttpHeaders_Ljava_util_Map_Handler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void SetHttpHeaders (IDictionary<string, string> p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='setReportData' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("setReportData", "([B)V", "GetSetReportData_arrayBHandler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void SetReportData (byte[] p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='setReportData' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setReportData", "(Ljava/lang/String;)V", "GetSetReportData_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void SetReportData (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='setSSLConfig' and count(parameter)=3 and parameter[1][@type='com.galvorio.torrelio.analytics.core.transport.ITransportHandler.Protocols'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='boolean']]"
		[Register ("setSSLConfig", "(Lcom/galvorio/torrelio/analytics/core/transport/ITransportHandler$Protocols;Ljava/lang/String;Z)V", "GetSetSSLConfig_Lcom_galvorio_torrelio_analytics_core_transport_ITransportHandler_Protocols_Ljava_lang_String_ZHandler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void SetSSLConfig (Galvorio.Torrelio.Analytics.Core.Transport.TransportHandlerProtocols p0, string p1, bool p2);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.core.transport']/interface[@name='ITransportHandler']/method[@name='setUrls' and count(parameter)=1 and parameter[1][@type='java.lang.String[]']]"
		[Register ("setUrls", "([Ljava/lang/String;)V", "GetSetUrls_arrayLjava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Transport.ITransportHandlerInvoker, Galvorio.Torrelio.HianalyticsCore")]
		void SetUrls (string[] p0);

	}
}

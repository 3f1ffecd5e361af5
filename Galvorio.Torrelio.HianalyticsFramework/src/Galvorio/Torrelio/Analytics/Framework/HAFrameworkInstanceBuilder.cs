/*
 * Wraps a Java builder object so managed code can configure and create a framework instance
 * through JNI. Each setter converts its managed argument to a JNI handle and calls the Java method
 * of the same name non-virtually. It then wraps the returned Java object as a new managed builder,
 * which lets calls be chained. Build passes a Java string and wraps the result as
 * IHAFrameworkInstance. All calls resolve their Java method ids through one static peer-members
 * object. That object is shared by every instance of the type.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Framework
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder", DoNotGenerateAcw=true)]
	public sealed class HAFrameworkInstanceBuilder : global::Java.Lang.Object {
		/// <summary>
		/// Raw JNI class handle of the Java builder class, read from the shared peer members.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the base Java.Lang.Object machinery this type's member table, so method lookups
		/// target the builder class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Java class handle reported as this binding's threshold class to the Android runtime.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed counterpart of the threshold class, taken from the same peer members.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Created once per type from the JNI class name and this managed type. Every constructor
		/// and method below finds its Java ids here, keyed by strings of the form "name.signature".
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder", typeof (HAFrameworkInstanceBuilder));

		/// <summary>
		/// Wraps an existing Java builder. The transfer value says how this wrapper treats the
		/// incoming reference.
		/// </summary>
		internal HAFrameworkInstanceBuilder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/constructor[@name='HAFrameworkInstance.Builder' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe HAFrameworkInstanceBuilder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already bound to this wrapper, so creating
			// a second one is skipped.
			if (Handle != IntPtr.Zero)
				return;

			// JNI signature of the Java no-argument constructor, used as the lookup key for both
			// creation steps.
			const string __id = "()V";
			try {
				// Allocates the Java object for the runtime type of this, which for this sealed
				// class is always HAFrameworkInstanceBuilder.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// Binds the new local reference to this wrapper, which takes it over. This must
				// happen before FinishCreateInstance, because that step works on this.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the object that was bound in the previous step.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='addEventListener' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.framework.listener.IEventListener']]"
		[Register ("addEventListener", "(Lcom/galvorio/torrelio/analytics/framework/listener/IEventListener;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder AddEventListener (global::Galvorio.Torrelio.Analytics.Framework.Listener.IEventListener p0)
		{
			// Returns a builder wrapping whatever Java object addEventListener returns, so calls
			// can chain.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener is sent as a Java null. A non-null listener is cast to
				// Java.Lang.Object, so an implementation that does not derive from it throws
				// InvalidCastException.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Non-virtual call: the Java method is invoked exactly as declared on the builder
				// class, whatever its runtime subclass.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("addEventListener.(Lcom/galvorio/torrelio/analytics/framework/listener/IEventListener;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", this, __args);
				// The returned local reference is handed to the new wrapper with TransferLocalRef,
				// so nothing is left to delete here.
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed listener reachable until the Java call has returned, so its
				// handle stays valid during the call.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='build' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("build", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance Build (string p0)
		{
			// Converts the managed string into a Java string local reference, which the finally
			// block must release.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// The Java signature declares the return type as the HAFrameworkInstance class.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("build.(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance;", this, __args);
				// The result is wrapped through the IHAFrameworkInstance interface, not the
				// abstract HAFrameworkInstance binding.
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstance> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Frees the Java string even if the call throws, so repeated builds do not pile up
				// local references.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='setCollectorConfig' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.framework.config.ICollectorConfig']]"
		[Register ("setCollectorConfig", "(Lcom/galvorio/torrelio/analytics/framework/config/ICollectorConfig;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder SetCollectorConfig (global::Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfig p0)
		{
			// Same marshal-and-chain pattern as AddEventListener, here carrying an
			// ICollectorConfig.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null config becomes a Java null. Any other value must be a Java.Lang.Object,
				// or the cast throws.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("setCollectorConfig.(Lcom/galvorio/torrelio/analytics/framework/config/ICollectorConfig;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the config wrapper alive across the Java call.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='setMandatoryParameters' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.framework.config.IMandatoryParameters']]"
		[Register ("setMandatoryParameters", "(Lcom/galvorio/torrelio/analytics/framework/config/IMandatoryParameters;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder SetMandatoryParameters (global::Galvorio.Torrelio.Analytics.Framework.Config.IMandatoryParameters p0)
		{
			// Same pattern, passing an IMandatoryParameters and returning a builder for chaining.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("setMandatoryParameters.(Lcom/galvorio/torrelio/analytics/framework/config/IMandatoryParameters;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the parameters wrapper alive until the Java call returns.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='setStorageHandler' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.core.storage.IStorageHandler']]"
		[Register ("setStorageHandler", "(Lcom/galvorio/torrelio/analytics/core/storage/IStorageHandler;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder SetStorageHandler (global::Galvorio.Torrelio.Analytics.Core.Storage.IStorageHandler p0)
		{
			// Same pattern for an IStorageHandler from the core storage package, not the framework
			// package.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("setStorageHandler.(Lcom/galvorio/torrelio/analytics/core/storage/IStorageHandler;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the handler wrapper alive across the call.
				global::System.GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance.Builder']/method[@name='setStoragePolicy' and count(parameter)=1 and parameter[1][@type='com.galvorio.torrelio.analytics.framework.policy.IStoragePolicy']]"
		[Register ("setStoragePolicy", "(Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", "")]
		public unsafe global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder SetStoragePolicy (global::Galvorio.Torrelio.Analytics.Framework.Policy.IStoragePolicy p0)
		{
			// Same pattern for an IStoragePolicy.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("setStoragePolicy.(Lcom/galvorio/torrelio/analytics/framework/policy/IStoragePolicy;)Lcom/galvorio/torrelio/analytics/framework/HAFrameworkInstance$Builder;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstanceBuilder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the policy wrapper alive until the call completes.
				global::System.GC.KeepAlive (p0);
			}
		}
	}
}

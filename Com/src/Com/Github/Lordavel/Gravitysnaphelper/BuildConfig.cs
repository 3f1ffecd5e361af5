/*
 * Publishes a Java class's build constants as C# constants and binds this managed type to that
 * Java class over JNI. One static _members descriptor supplies the class handle and peer type that
 * class_ref, JniPeerMembers, ThresholdClass and ThresholdType return. It also drives the
 * parameterless constructor, which creates the Java object in two steps around SetHandle.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Com.Github.Lordavel.Gravitysnaphelper {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.lordavel.gravitysnaphelper']/class[@name='BuildConfig']"
	[global::Android.Runtime.Register ("com/github/lordavel/gravitysnaphelper/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {

		/// <summary>
		/// Being const, these values are copied into calling assemblies when they compile, so
		/// callers keep an old value until rebuilt; Register maps each one to its Java field name.
		/// </summary>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		[global::System.Obsolete ("deprecated")]
		public const string ApplicationId = "com.github.lordavel.gravitysnaphelper";

		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = "release";

		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = false;

		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = "";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.lordavel.gravitysnaphelper']/class[@name='BuildConfig']/field[@name='LIBRARY_PACKAGE_NAME']"
		[Register ("LIBRARY_PACKAGE_NAME")]
		public const string LibraryPackageName = "com.github.lordavel.gravitysnaphelper";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.lordavel.gravitysnaphelper']/class[@name='BuildConfig']/field[@name='VERSION_CODE']"
		[Register ("VERSION_CODE")]
		public const int VersionCode = 1;

		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = "1.0";

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Created once during static initialization; every handle lookup and constructor call in
		/// this class goes through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/lordavel/gravitysnaphelper/BuildConfig", typeof (BuildConfig));

		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// When a Java handle is already attached, no second Java object is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			 // SetHandle takes ownership of the returned local reference before
			 // FinishCreateInstance, which then completes construction on this already-bound peer.
			 var __ret = _members.InstanceMethods.StartCreateInstance("()V", ((object) this).GetType (), null);
			SetHandle (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance("()V", this, null);
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

	}
}

/*
 * Mirrors a Java class of build constants as C# const fields, each tied by its Register attribute
 * to the Java static field it copies. It also provides a peer wrapper that can create or wrap
 * instances of that class. The values are C# constants, so the compiler copies them into every
 * calling assembly rather than reading them from Java at run time. A changed value therefore
 * reaches callers only when they are recompiled.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Agconnect.Credential {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']"
	[Register ("com/galvorio/agconnect/credential/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {
		/// <summary>
		/// Wraps an existing Java object. Because the constructor is internal and the class is
		/// sealed, only this assembly can bind peers, and no subclass can exist.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer)
		: base (javaReference, transfer)
	{
	}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='APPLICATION_ID']"
		[Register ("APPLICATION_ID")]
		public const string ApplicationId = "com.galvorio.agconnect.credential";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='BUILD_TYPE']"
		[Register ("BUILD_TYPE")]
		public const string BuildType = "release";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='DEBUG']"
		[Register ("DEBUG")]
		public const bool Debug = false;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='FLAVOR']"
		[Register ("FLAVOR")]
		public const string Flavor = "";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='VERSION_CODE']"
		[Register ("VERSION_CODE")]
		public const int VersionCode = -1;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/field[@name='VERSION_NAME']"
		[Register ("VERSION_NAME")]
		public const string VersionName = "1.5.0.300";

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns early when this peer is being built for a Java object that already exists,
			// so no second Java instance is made.
			if (Handle != IntPtr.Zero)
				return;

			// The class is sealed, so GetType() is always BuildConfig here and the plain Java
			// class is instantiated.
			global::Java.Interop.JniObjectReference activationRef = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			// The peer takes ownership of the new local reference and keeps its own reference in
			// its place.
			SetHandle (activationRef.Handle, JniHandleOwnership.TransferLocalRef);
			// Completes construction only after the handle is attached, keeping the managed and
			// Java objects paired.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
		/// <summary>
		/// Raw JNI class handle for the Java class, read from the shared member table.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Member table tying this type to its Java class name; the constructor and the overrides
		/// below all read it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/agconnect/credential/BuildConfig", typeof (BuildConfig));

		/// <summary>
		/// Points the base class at this type's member table instead of the one for
		/// java.lang.Object.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage", Justification = "Type is not public API.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Security", "CA5393:Do not use unsafe DLL import search path", Justification = "Type is not public API.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Java class handle for this binding level, from the same table as JniPeerMembers.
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
		/// Managed type paired with ThresholdClass; for this sealed type it is always BuildConfig.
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

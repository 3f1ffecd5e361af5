/*
 * Wraps a Java object implementing RomAttributeCollector so managed code can call it, and lets
 * Java call a managed implementation. The constructor checks the handle's Java class and keeps a
 * global reference to it. DoCollector looks up the doCollector method ID on that class, caches it
 * and calls it. In the other direction, GetDoCollectorHandler supplies a cached delegate over
 * n_DoCollector, which finds the managed peer and returns its result as a local JNI handle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{
    [global::Android.Runtime.Register("com/galvorio/torrelio/analytics/framework/config/RomAttributeCollector", DoNotGenerateAcw = true)]
    internal class IRomAttributeCollectorInvoker : global::Java.Lang.Object, IRomAttributeCollector
    {
        /// <summary>
        /// Peer members keyed by the Java class name; java_class_ref and ThresholdType both read
        /// from this shared static.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers("com/galvorio/torrelio/analytics/framework/config/RomAttributeCollector", typeof(IRomAttributeCollectorInvoker));

        /// <summary>
        /// Created by GetDoCollectorHandler on first request and returned for later ones.
        /// </summary>
        static Delegate cb_doCollector;

        /// <summary>
        /// Global reference to the wrapped instance's runtime class, which may be a subclass of
        /// RomAttributeCollector; Dispose releases it.
        /// </summary>
        IntPtr class_ref;
        /// <summary>
        /// Zero until the first DoCollector call looks the method up on class_ref.
        /// </summary>
        IntPtr id_doCollector;

        static IntPtr java_class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        public static IRomAttributeCollector GetObject(IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<IRomAttributeCollector>(handle, transfer);
        }

        /// <summary>
        /// Runs before the base constructor takes the handle, so a handle of the wrong Java type
        /// throws InvalidCastException naming its actual class.
        /// </summary>
        static IntPtr Validate(IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
            {
                throw new InvalidCastException("Unable to convert instance of type '" + JNIEnv.GetClassNameFromInstance(handle) + "' to type 'com.galvorio.torrelio.analytics.framework.config.RomAttributeCollector'.");
            }
            return handle;
        }

        protected override void Dispose(bool disposing)
        {
            // The zero check and the reset below mean a second Dispose call skips DeleteGlobalRef
            // rather than freeing the same reference again.
            if (class_ref != IntPtr.Zero)
            {
                JNIEnv.DeleteGlobalRef(class_ref);
            }
            class_ref = IntPtr.Zero;
            base.Dispose(disposing);
        }

        public IRomAttributeCollectorInvoker(IntPtr handle, JniHandleOwnership transfer) : base(Validate(handle), transfer)
        {
            // GetObjectClass yields a local reference valid only in the current native frame, so
            // it is promoted to a global reference for class_ref and the local one is freed at
            // once.
            IntPtr localRef = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(localRef);
            JNIEnv.DeleteLocalRef(localRef);
        }

        static Delegate GetDoCollectorHandler()
        {
            if (cb_doCollector == null)
            {
                cb_doCollector = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_L(n_DoCollector));
            }
            return cb_doCollector;
        }

        static IntPtr n_DoCollector(IntPtr jnienv, IntPtr native__this)
        {
            // DoNotTransfer: the handle belongs to the JNI caller, so the managed peer does not
            // take ownership of it or delete it.
            var __this = global::Java.Lang.Object.GetObject<IRomAttributeCollector>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The managed JSONObject is handed back to Java as a new local reference.
            return JNIEnv.ToLocalJniHandle(__this.DoCollector());
        }

        public JSONObject DoCollector()
        {
            if (id_doCollector == IntPtr.Zero)
            {
                id_doCollector = JNIEnv.GetMethodID(class_ref, "doCollector", "()Lorg/json/JSONObject;");
            }

            // CallObjectMethod returns a local reference; TransferLocalRef gives it to the
            // JSONObject wrapper, which then owns it.
            return global::Java.Lang.Object.GetObject<JSONObject>(JNIEnv.CallObjectMethod(Handle, id_doCollector), JniHandleOwnership.TransferLocalRef);
        }
    }
}

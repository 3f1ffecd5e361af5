/*
 * Exposes a Java configuration interface to C# as ICollectorConfig and lets calls cross between
 * Java and .NET in both directions. Each Register attribute on an interface member names the Java
 * method, its JNI signature and a connector string, which points to a static Get...Handler method
 * in ICollectorConfigInvoker. When managed code holds a Java object, the invoker's instance
 * methods look up the Java method ID once, pass converted arguments and turn the returned handle
 * into a managed value. When Java calls a managed implementation, the matching n_ method converts
 * the JNI arguments, calls the interface member and hands back a JNI value. Each string argument
 * becomes a local Java string that is deleted once the call returns.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using Java.Util;
using Galvorio.Torrelio.Analytics.Core.Storage;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{
    /// <summary>
    /// The third Register argument names the invoker type that the runtime uses to wrap a Java
    /// object whose managed peer is known only as this interface.
    /// </summary>
    [Register("com/galvorio/torrelio/analytics/framework/config/ICollectorConfig", "", "Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker")]
    public interface ICollectorConfig : IJavaObject
    {
        string AppId
        {
            [Register("getAppId", "()Ljava/lang/String;", "GetGetAppIdHandler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
            get;
        }

        /// <summary>
        /// The connector string is "HandlerMethod:Type, Assembly"; the runtime calls that static
        /// method to get the delegate Java uses when a managed class implements this member.
        /// </summary>
        [Register("getCollectUrls", "(Ljava/lang/String;)[Ljava/lang/String;", "GetGetCollectUrls_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        string[] GetCollectUrls(string p0);

        [Register("getDeviceAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/DeviceAttributeCollector;", "GetGetDeviceAttribute_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IDeviceAttributeCollector GetDeviceAttribute(string p0);

        [Register("getEvtCustomHeader", "(Ljava/lang/String;Lorg/json/JSONObject;)Lcom/galvorio/torrelio/analytics/framework/config/EvtHeaderAttributeCollector;", "GetGetEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IEvtHeaderAttributeCollector GetEvtCustomHeader(string p0, JSONObject p1);

        [Register("getHttpHeader", "(Ljava/lang/String;)Ljava/util/Map;", "GetGetHttpHeader_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IDictionary<string, string> GetHttpHeader(string p0);

        [Register("getRomAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/RomAttributeCollector;", "GetGetRomAttribute_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IRomAttributeCollector GetRomAttribute(string p0);

        [Register("getSpecialEvent", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/core/storage/Event;", "GetGetSpecialEvent_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        Event GetSpecialEvent(string p0);

        [Register("isEnableSession", "(Ljava/lang/String;)Z", "GetIsEnableSession_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        bool IsEnableSession(string p0);
    }

    /// <summary>
    /// DoNotGenerateAcw is set because this class only wraps existing Java objects, so no Java-side
    /// class is needed for it.
    /// </summary>
    [Register("com/galvorio/torrelio/analytics/framework/config/ICollectorConfig", DoNotGenerateAcw = true)]
    internal class ICollectorConfigInvoker : Java.Lang.Object, ICollectorConfig
    {
        /// <summary>
        /// Holds JNI metadata for the Java interface type itself, not for the concrete class of any
        /// wrapped object.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers("com/galvorio/torrelio/analytics/framework/config/ICollectorConfig", typeof(ICollectorConfigInvoker));

        /// <summary>
        /// Handle of the interface class, used by Validate to test whether an incoming object
        /// implements the interface.
        /// </summary>
        static IntPtr java_class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        /// <summary>
        /// Returns the concrete runtime class of the wrapped object, which is the same class that
        /// every method ID in this invoker is looked up on.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Global reference to the wrapped object's runtime class. It is set in the constructor and
        /// released in Dispose, and all method-ID lookups below depend on it being non-zero.
        /// </summary>
        IntPtr class_ref;

        /// <summary>
        /// Returns the existing managed peer for the handle or creates one; transfer tells the
        /// runtime whether the caller's reference is now owned by the wrapper.
        /// </summary>
        public static ICollectorConfig GetObject(IntPtr handle, JniHandleOwnership transfer)
        {
            return Java.Lang.Object.GetObject<ICollectorConfig>(handle, transfer);
        }

        /// <summary>
        /// Runs before the base constructor so a handle to an object that does not implement the
        /// interface is rejected with InvalidCastException, before any wrapper takes ownership of
        /// it.
        /// </summary>
        static IntPtr Validate(IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
                throw new InvalidCastException("Unable to convert instance of type '" + JNIEnv.GetClassNameFromInstance(handle) + "' to type 'com.galvorio.torrelio.analytics.framework.config.ICollectorConfig'.");
            return handle;
        }

        /// <summary>
        /// Deletes the class reference before base disposal. Zeroing it stops a second Dispose from
        /// deleting the same global reference twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef(class_ref);
            class_ref = IntPtr.Zero;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Validate runs first through the base call, so by the time this body runs, Handle is
        /// known to implement the interface.
        /// </summary>
        public ICollectorConfigInvoker(IntPtr handle, JniHandleOwnership transfer) : base(Validate(handle), transfer)
        {
            // GetObjectClass returns a local reference that only lives for the current native
            // frame. It is promoted to a global reference so it can be kept in class_ref, and the
            // local copy is then deleted.
            IntPtr localClass = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(localClass);
            JNIEnv.DeleteLocalRef(localClass);
        }

        /// <summary>
        /// Delegate cache shared by all instances. It is created on the first request from the
        /// runtime and reused afterwards.
        /// </summary>
        static Delegate cb_getAppId;

        /// <summary>
        /// Wraps n_GetAppId in a delegate whose type matches its two-IntPtr, IntPtr-returning
        /// signature, so Java can call it as getAppId.
        /// </summary>
        static Delegate GetGetAppIdHandler()
        {
            if (cb_getAppId == null)
                cb_getAppId = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_L(n_GetAppId));
            return cb_getAppId;
        }

        /// <summary>
        /// Java-to-managed entry point. DoNotTransfer leaves ownership of native__this with Java,
        /// and NewString returns a new local string that Java receives as the method result.
        /// </summary>
        static IntPtr n_GetAppId(IntPtr jnienv, IntPtr native__this)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.NewString(self.AppId);
        }

        /// <summary>
        /// Per-instance cache of the Java method ID. It stays IntPtr.Zero until the first call,
        /// which means the name and signature lookup happens only once per wrapper.
        /// </summary>
        IntPtr id_getAppId;

        /// <summary>
        /// The lookup uses class_ref, the concrete class, and its signature string has to match the
        /// Java method exactly, or GetMethodID will fail.
        /// </summary>
        public string AppId
        {
            get
            {
                if (id_getAppId == IntPtr.Zero)
                    id_getAppId = JNIEnv.GetMethodID(class_ref, "getAppId", "()Ljava/lang/String;");
                // TransferLocalRef lets GetString release the returned local reference after
                // copying it into a managed string.
                return JNIEnv.GetString(JNIEnv.CallObjectMethod(Handle, id_getAppId), JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_getCollectUrls_Ljava_lang_String_;

        static Delegate GetGetCollectUrls_Ljava_lang_String_Handler()
        {
            if (cb_getCollectUrls_Ljava_lang_String_ == null)
                cb_getCollectUrls_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_L(n_GetCollectUrls_Ljava_lang_String_));
            return cb_getCollectUrls_Ljava_lang_String_;
        }

        /// <summary>
        /// The incoming string is only borrowed (DoNotTransfer). NewArray builds a new Java
        /// String[] from the managed result and returns its handle to Java.
        /// </summary>
        static IntPtr n_GetCollectUrls_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.NewArray(self.GetCollectUrls(p0));
        }

        IntPtr id_getCollectUrls_Ljava_lang_String_;

        /// <summary>
        /// Passes p0 as a new local Java string in a one-slot stack argument array. GetArray copies
        /// the returned Java String[] into a managed string[] and releases the returned reference;
        /// the argument string is deleted afterwards.
        /// </summary>
        public unsafe string[] GetCollectUrls(string p0)
        {
            if (id_getCollectUrls_Ljava_lang_String_ == IntPtr.Zero)
                id_getCollectUrls_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "getCollectUrls", "(Ljava/lang/String;)[Ljava/lang/String;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = (string[])JNIEnv.GetArray(JNIEnv.CallObjectMethod(Handle, id_getCollectUrls_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef, typeof(string));
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_getDeviceAttribute_Ljava_lang_String_;

        static Delegate GetGetDeviceAttribute_Ljava_lang_String_Handler()
        {
            if (cb_getDeviceAttribute_Ljava_lang_String_ == null)
                cb_getDeviceAttribute_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_L(n_GetDeviceAttribute_Ljava_lang_String_));
            return cb_getDeviceAttribute_Ljava_lang_String_;
        }

        /// <summary>
        /// ToLocalJniHandle turns the managed collector into a local JNI reference that Java takes
        /// as the return value.
        /// </summary>
        static IntPtr n_GetDeviceAttribute_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle(self.GetDeviceAttribute(p0));
        }

        IntPtr id_getDeviceAttribute_Ljava_lang_String_;

        /// <summary>
        /// Same call pattern as GetCollectUrls. The returned object is wrapped as
        /// IDeviceAttributeCollector, and with TransferLocalRef the wrapper owns the returned
        /// reference.
        /// </summary>
        public unsafe IDeviceAttributeCollector GetDeviceAttribute(string p0)
        {
            if (id_getDeviceAttribute_Ljava_lang_String_ == IntPtr.Zero)
                id_getDeviceAttribute_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "getDeviceAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/DeviceAttributeCollector;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = Java.Lang.Object.GetObject<IDeviceAttributeCollector>(JNIEnv.CallObjectMethod(Handle, id_getDeviceAttribute_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_;

        /// <summary>
        /// Its delegate type takes two reference arguments after env and this, matching the string
        /// and JSONObject parameters of getEvtCustomHeader.
        /// </summary>
        static Delegate GetGetEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_Handler()
        {
            if (cb_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_ == null)
                cb_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPLL_L(n_GetEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_));
            return cb_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_;
        }

        /// <summary>
        /// The JSONObject handle is borrowed with DoNotTransfer, so the wrapper made here does not
        /// take ownership of Java's reference.
        /// </summary>
        static IntPtr n_GetEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = Java.Lang.Object.GetObject<JSONObject>(native_p1, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle(self.GetEvtCustomHeader(p0, p1));
        }

        IntPtr id_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_;

        /// <summary>
        /// Two argument slots are used. A null p1 is sent as IntPtr.Zero, which Java sees as a null
        /// JSONObject. Only nativeP0 is deleted afterwards, because p1's handle still belongs to
        /// its managed wrapper.
        /// </summary>
        public unsafe IEvtHeaderAttributeCollector GetEvtCustomHeader(string p0, JSONObject p1)
        {
            if (id_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_ == IntPtr.Zero)
                id_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_ = JNIEnv.GetMethodID(class_ref, "getEvtCustomHeader", "(Ljava/lang/String;Lorg/json/JSONObject;)Lcom/galvorio/torrelio/analytics/framework/config/EvtHeaderAttributeCollector;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[2];
            args[0] = new JValue(nativeP0);
            args[1] = new JValue(p1 == null ? IntPtr.Zero : p1.Handle);
            var result = Java.Lang.Object.GetObject<IEvtHeaderAttributeCollector>(JNIEnv.CallObjectMethod(Handle, id_getEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_, args), JniHandleOwnership.TransferLocalRef);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_getHttpHeader_Ljava_lang_String_;

        static Delegate GetGetHttpHeader_Ljava_lang_String_Handler()
        {
            if (cb_getHttpHeader_Ljava_lang_String_ == null)
                cb_getHttpHeader_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_L(n_GetHttpHeader_Ljava_lang_String_));
            return cb_getHttpHeader_Ljava_lang_String_;
        }

        /// <summary>
        /// JavaDictionary converts the managed dictionary into a java.util.Map handle that is
        /// returned to Java.
        /// </summary>
        static IntPtr n_GetHttpHeader_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return JavaDictionary<string, string>.ToLocalJniHandle(self.GetHttpHeader(p0));
        }

        IntPtr id_getHttpHeader_Ljava_lang_String_;

        /// <summary>
        /// The returned java.util.Map handle is wrapped by JavaDictionary, so reads through the
        /// result go to the Java map that getHttpHeader returned.
        /// </summary>
        public unsafe IDictionary<string, string> GetHttpHeader(string p0)
        {
            if (id_getHttpHeader_Ljava_lang_String_ == IntPtr.Zero)
                id_getHttpHeader_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "getHttpHeader", "(Ljava/lang/String;)Ljava/util/Map;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = JavaDictionary<string, string>.FromJniHandle(JNIEnv.CallObjectMethod(Handle, id_getHttpHeader_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_getRomAttribute_Ljava_lang_String_;

        static Delegate GetGetRomAttribute_Ljava_lang_String_Handler()
        {
            if (cb_getRomAttribute_Ljava_lang_String_ == null)
                cb_getRomAttribute_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_L(n_GetRomAttribute_Ljava_lang_String_));
            return cb_getRomAttribute_Ljava_lang_String_;
        }

        /// <summary>
        /// Same pattern as the device-attribute handler, but it returns the ROM collector's JNI
        /// handle.
        /// </summary>
        static IntPtr n_GetRomAttribute_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle(self.GetRomAttribute(p0));
        }

        IntPtr id_getRomAttribute_Ljava_lang_String_;

        /// <summary>
        /// Follows the shared pattern: a cached method ID, one string argument, the returned
        /// reference owned by the wrapper, then the argument string deleted.
        /// </summary>
        public unsafe IRomAttributeCollector GetRomAttribute(string p0)
        {
            if (id_getRomAttribute_Ljava_lang_String_ == IntPtr.Zero)
                id_getRomAttribute_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "getRomAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/RomAttributeCollector;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = Java.Lang.Object.GetObject<IRomAttributeCollector>(JNIEnv.CallObjectMethod(Handle, id_getRomAttribute_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_getSpecialEvent_Ljava_lang_String_;

        static Delegate GetGetSpecialEvent_Ljava_lang_String_Handler()
        {
            if (cb_getSpecialEvent_Ljava_lang_String_ == null)
                cb_getSpecialEvent_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_L(n_GetSpecialEvent_Ljava_lang_String_));
            return cb_getSpecialEvent_Ljava_lang_String_;
        }

        /// <summary>
        /// The Event returned by the managed implementation is handed to Java as a local JNI
        /// reference.
        /// </summary>
        static IntPtr n_GetSpecialEvent_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle(self.GetSpecialEvent(p0));
        }

        IntPtr id_getSpecialEvent_Ljava_lang_String_;

        /// <summary>
        /// The returned Event handle is wrapped, and the wrapper owns it through TransferLocalRef.
        /// The argument string is released after the call.
        /// </summary>
        public unsafe Event GetSpecialEvent(string p0)
        {
            if (id_getSpecialEvent_Ljava_lang_String_ == IntPtr.Zero)
                id_getSpecialEvent_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "getSpecialEvent", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/core/storage/Event;");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = Java.Lang.Object.GetObject<Event>(JNIEnv.CallObjectMethod(Handle, id_getSpecialEvent_Ljava_lang_String_, args), JniHandleOwnership.TransferLocalRef);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }

        static Delegate cb_isEnableSession_Ljava_lang_String_;

        /// <summary>
        /// Unlike the other handlers, its delegate type returns a boolean, matching the Z return in
        /// the JNI signature.
        /// </summary>
        static Delegate GetIsEnableSession_Ljava_lang_String_Handler()
        {
            if (cb_isEnableSession_Ljava_lang_String_ == null)
                cb_isEnableSession_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_Z(n_IsEnableSession_Ljava_lang_String_));
            return cb_isEnableSession_Ljava_lang_String_;
        }

        /// <summary>
        /// Returns the managed bool directly, because a primitive result has no JNI reference to
        /// create.
        /// </summary>
        static bool n_IsEnableSession_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var self = Java.Lang.Object.GetObject<ICollectorConfig>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
            return self.IsEnableSession(p0);
        }

        IntPtr id_isEnableSession_Ljava_lang_String_;

        /// <summary>
        /// CallBooleanMethod returns a primitive, so only the argument string needs releasing after
        /// the call.
        /// </summary>
        public unsafe bool IsEnableSession(string p0)
        {
            if (id_isEnableSession_Ljava_lang_String_ == IntPtr.Zero)
                id_isEnableSession_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "isEnableSession", "(Ljava/lang/String;)Z");
            IntPtr nativeP0 = JNIEnv.NewString(p0);
            JValue* args = stackalloc JValue[1];
            args[0] = new JValue(nativeP0);
            var result = JNIEnv.CallBooleanMethod(Handle, id_isEnableSession_Ljava_lang_String_, args);
            JNIEnv.DeleteLocalRef(nativeP0);
            return result;
        }
    }
}

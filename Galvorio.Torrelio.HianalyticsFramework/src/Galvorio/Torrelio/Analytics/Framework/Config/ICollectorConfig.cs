/*
 * Declares the Java-bound configuration a collector is queried through: an app id, plus lookups
 * that each take a string p0 and return collection URLs, HTTP headers, session enablement, a
 * special Event or one of three attribute collectors. Each member's Register attribute ties it to
 * a Java method name and JNI signature, and names the handler on the invoker type that routes Java
 * calls into managed code.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Galvorio.Torrelio.Analytics.Core.Storage;
using Java.Interop;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config 
{
    [Register("com/galvorio/torrelio/analytics/framework/config/ICollectorConfig", "", "Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker")]
    public interface ICollectorConfig : IJavaObject, IDisposable, IJavaPeerable
    {
        string AppId
        {
            [Register("getAppId", "()Ljava/lang/String;", "GetGetAppIdHandler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")] get;
        }

        /// <summary>
        /// Returns a Java String array, which arrives in managed code as string[].
        /// </summary>
        [Register("getCollectUrls", "(Ljava/lang/String;)[Ljava/lang/String;", "GetGetCollectUrls_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        string[] GetCollectUrls(string p0);

        [Register("getDeviceAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/DeviceAttributeCollector;", "GetGetDeviceAttribute_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IDeviceAttributeCollector GetDeviceAttribute(string p0);

        /// <summary>
        /// Unlike the other lookups, this one takes a JSONObject p1 alongside p0 and returns an
        /// EvtHeaderAttributeCollector.
        /// </summary>
        [Register("getEvtCustomHeader", "(Ljava/lang/String;Lorg/json/JSONObject;)Lcom/galvorio/torrelio/analytics/framework/config/EvtHeaderAttributeCollector;", "GetGetEvtCustomHeader_Ljava_lang_String_Lorg_json_JSONObject_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IEvtHeaderAttributeCollector GetEvtCustomHeader(string p0, JSONObject p1);

        /// <summary>
        /// The Java method returns java.util.Map, which surfaces here as IDictionary&lt;string,
        /// string&gt;.
        /// </summary>
        [Register("getHttpHeader", "(Ljava/lang/String;)Ljava/util/Map;", "GetGetHttpHeader_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IDictionary<string, string> GetHttpHeader(string p0);

        [Register("getRomAttribute", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/framework/config/RomAttributeCollector;", "GetGetRomAttribute_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        IRomAttributeCollector GetRomAttribute(string p0);

        /// <summary>
        /// Returns an Event from the core storage namespace, the same type that ICallback.OnResult
        /// receives in its list.
        /// </summary>
        [Register("getSpecialEvent", "(Ljava/lang/String;)Lcom/galvorio/torrelio/analytics/core/storage/Event;", "GetGetSpecialEvent_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        Event GetSpecialEvent(string p0);

        /// <summary>
        /// Signature (Ljava/lang/String;)Z: one string in, one boolean out.
        /// </summary>
        [Register("isEnableSession", "(Ljava/lang/String;)Z", "GetIsEnableSession_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICollectorConfigInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        bool IsEnableSession(string p0);
    }
}

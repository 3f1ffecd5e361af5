/*
 * Declares a Java-bound collector whose only method, DoCollector, takes no arguments and returns a
 * JSONObject. ICollectorConfig.GetDeviceAttribute hands out instances of it.
 */
using Java.Interop;
using System;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{

    [global::Android.Runtime.Register("com/galvorio/torrelio/analytics/framework/config/DeviceAttributeCollector", "", "Galvorio.Torrelio.Analytics.Framework.Config.IDeviceAttributeCollectorInvoker")]
    public interface IDeviceAttributeCollector : global::Android.Runtime.IJavaObject, IDisposable, IJavaPeerable
    {
        [global::Android.Runtime.Register("doCollector", "()Lorg/json/JSONObject;", "GetDoCollectorHandler:Galvorio.Torrelio.Analytics.Framework.Config.IDeviceAttributeCollectorInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        JSONObject DoCollector();
    }
}

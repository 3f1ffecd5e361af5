/*
 * Declares the C# binding of a Java callback interface that receives either an int on failure or a
 * Response on success. Register attributes tie each method to its Java name, its JNI signature and
 * a handler on ICallbackListenerInvoker.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Core.Transport
{
    /// <summary>
    /// ICallbackListenerInvoker wraps Java implementations passed into C#. The JNI path here must
    /// match the Java package exactly.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute("com/galvorio/torrelio/analytics/core/transport/CallbackListener", "", "Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListenerInvoker")]

    public interface ICallbackListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
    {
        /// <java-name>onFailure</java-name>
        [global::Android.Runtime.Register("onFailure", "(I)V", "GetOnFailure_IHandler:Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListenerInvoker, Galvorio.Torrelio.HianalyticsCore")]

        void OnFailure(int p0);

        /// <java-name>onSuccess</java-name>
        [global::Android.Runtime.Register("onSuccess", "(Lcom/galvorio/torrelio/analytics/core/transport/net/Response;)V", "GetOnSuccess_Lcom_galvorio_torrelio_analytics_core_transport_net_Response_Handler:Galvorio.Torrelio.Analytics.Core.Transport.ICallbackListenerInvoker, Galvorio.Torrelio.HianalyticsCore")]

        void OnSuccess(global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response p0);
    }
}

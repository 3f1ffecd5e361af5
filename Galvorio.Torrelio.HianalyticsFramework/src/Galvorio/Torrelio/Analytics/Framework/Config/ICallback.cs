/*
 * Declares a Java-bound callback. Through it, Java code can ask whether results need storage and
 * can deliver a result made of an int, a long and a list of Event objects.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Galvorio.Torrelio.Analytics.Core.Storage;
using Java.Interop;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Galvorio.Torrelio.Analytics.Framework.Config 
{
    [Register("com/galvorio/torrelio/analytics/framework/config/ICallback", "", "Galvorio.Torrelio.Analytics.Framework.Config.ICallbackInvoker")]
    public interface ICallback : IJavaObject, IDisposable, IJavaPeerable
    {
        bool IsNeedStorage
        {
            // The JNI signature ()Z means the Java getter takes no arguments and returns a
            // boolean.
            [Register("isNeedStorage", "()Z", "GetIsNeedStorageHandler:Galvorio.Torrelio.Analytics.Framework.Config.ICallbackInvoker, Galvorio.Torrelio.HianalyticsFramework")] get;
        }

        /// <summary>
        /// The JNI signature (IJLjava/util/List;)V maps p0 to a Java int, p1 to a Java long and p2
        /// to a java.util.List, with no return value.
        /// </summary>
        [Register("onResult", "(IJLjava/util/List;)V", "GetOnResult_IJLjava_util_List_Handler:Galvorio.Torrelio.Analytics.Framework.Config.ICallbackInvoker, Galvorio.Torrelio.HianalyticsFramework")]
        void OnResult(int p0, long p1, IList<Event> p2);
    }
}

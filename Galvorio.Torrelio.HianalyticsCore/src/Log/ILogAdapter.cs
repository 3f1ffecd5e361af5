/*
 * Declares the C# binding of a Java logging interface, so a C# class can implement it for Java
 * callers and a Java implementation can be called from C#. Each method carries a Register
 * attribute that pairs it with its Java name and its JNI signature. The attribute also names a
 * static handler on ILogAdapterInvoker that routes the call. The two Println overloads differ only
 * in taking two or three strings after the int.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Analytics.Core.Log
{
    /// <summary>
    /// The first argument is the Java type's JNI path and the third names ILogAdapterInvoker, which
    /// wraps Java-side implementations when they reach C#. These strings and each method's
    /// signature must match the Java declarations exactly, because the binding looks them up by
    /// name at run time.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute("com/galvorio/torrelio/analytics/core/log/LogAdapter", "", "Galvorio.Torrelio.Analytics.Core.Log.ILogAdapterInvoker")]

    public interface ILogAdapter : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
    {
        /// <java-name>init</java-name>
        [global::Android.Runtime.Register("init", "(ILjava/lang/String;)V", "GetInit_ILjava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Log.ILogAdapterInvoker, Galvorio.Torrelio.HianalyticsCore")]

        void Init(int p0, string p1);

        /// <java-name>isLoggable</java-name>
        [global::Android.Runtime.Register("isLoggable", "(I)Z", "GetIsLoggable_IHandler:Galvorio.Torrelio.Analytics.Core.Log.ILogAdapterInvoker, Galvorio.Torrelio.HianalyticsCore")]

        bool IsLoggable(int p0);

        /// <java-name>println</java-name>
        [global::Android.Runtime.Register("println", "(ILjava/lang/String;Ljava/lang/String;)V", "GetPrintln_ILjava_lang_String_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Log.ILogAdapterInvoker, Galvorio.Torrelio.HianalyticsCore")]

        void Println(int p0, string p1, string p2);

        /// <java-name>println</java-name>
        [global::Android.Runtime.Register("println", "(ILjava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetPrintln_ILjava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler:Galvorio.Torrelio.Analytics.Core.Log.ILogAdapterInvoker, Galvorio.Torrelio.HianalyticsCore")]

        void Println(int p0, string p1, string p2, string p3);
    }
}

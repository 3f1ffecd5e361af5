using System;
using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Core.Transport.Net {

	/// <summary>
	/// The Java Response that HttpTransportHandler.Execute gives and CallbackListener.OnSuccess takes;
	/// the callers use none of its members, so none is bound.
	/// </summary>
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/core/transport/net/Response", DoNotGenerateAcw=true)]
	public class Response : global::Java.Lang.Object {

		protected Response (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}

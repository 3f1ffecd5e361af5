using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Framework
{
	/// <summary>
	/// The Java HAFrameworkInstance that HAFrameworkInstanceBuilder.Build gives: reports events and
	/// follows the app's sessions (the members its invoker, IHAFrameworkInstanceInvoker, calls on the
	/// Java object).
	/// </summary>
	[Register ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance", "", "Galvorio.Torrelio.Analytics.Framework.IHAFrameworkInstanceInvoker")]
	public partial interface IHAFrameworkInstance : IJavaObject, IDisposable, global::Java.Interop.IJavaPeerable
	{
		void ClearCacheData (string p0);

		void OnBackground (long p0);

		void OnEvent (string p0, IList<global::Org.Json.JSONObject> p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2);

		void OnEvent (string p0, IList<global::Org.Json.JSONObject> p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2, long p3);

		void OnEvent (IList<global::Galvorio.Torrelio.Analytics.Core.Storage.Event> p0, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p1);

		void OnForeground (long p0);

		void OnReport (string p0, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p1);

		void OnStreamEvent (string p0, IList<global::Org.Json.JSONObject> p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2);

		void OnStreamEvent (string p0, IList<global::Org.Json.JSONObject> p1, global::Galvorio.Torrelio.Analytics.Framework.Config.ICallback p2, long p3);

		void SetMinSessionDuration (long p0);

		void SetNeedRefreshSession (bool p0);

		void SetSessionTimeoutDuration (long p0);
	}
}

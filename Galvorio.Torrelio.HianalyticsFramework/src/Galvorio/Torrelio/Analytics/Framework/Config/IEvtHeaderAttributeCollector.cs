/*
 * Binds a Java interface with one no-argument method that returns an org.json JSONObject, letting
 * managed code call a Java implementation through the named invoker type.
 */
using Android.Runtime;
using Java.Lang;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{
	[Register("com/galvorio/torrelio/analytics/framework/config/EvtHeaderAttributeCollector", "", "Galvorio.Torrelio.Analytics.Framework.Config.IEvtHeaderAttributeCollectorInvoker")]
	public interface IEvtHeaderAttributeCollector : IJavaObject
	{
		/// <summary>
		/// The signature ()Lorg/json/JSONObject; means no arguments and a JSONObject result.
		/// </summary>
		[Register("doCollector", "()Lorg/json/JSONObject;", "GetDoCollectorHandler:Galvorio.Torrelio.Analytics.Framework.Config.IEvtHeaderAttributeCollectorInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		JSONObject DoCollector();
	}
}

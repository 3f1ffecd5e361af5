/*
 * Binds a Java interface whose single method takes no arguments and returns an org.json
 * JSONObject, reached from managed code through the named invoker type.
 */
using Android.Runtime;
using Java.Lang;
using Org.Json;

namespace Galvorio.Torrelio.Analytics.Framework.Config
{
	[Register("com/galvorio/torrelio/analytics/framework/config/RomAttributeCollector", "", "Galvorio.Torrelio.Analytics.Framework.Config.IRomAttributeCollectorInvoker")]
	public interface IRomAttributeCollector : IJavaObject
	{
		[Register("doCollector", "()Lorg/json/JSONObject;", "GetDoCollectorHandler:Galvorio.Torrelio.Analytics.Framework.Config.IRomAttributeCollectorInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		JSONObject DoCollector();
	}
}

// Stand-in for Mono.Android's Org.Json.JSONObject (org.json.JSONObject): a JSON object as the bound Java
// methods take and give it.
namespace Org.Json
{
	public partial class JSONObject : Java.Lang.Object
	{
	}
}

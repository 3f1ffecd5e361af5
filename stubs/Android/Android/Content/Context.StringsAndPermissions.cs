// Stand-in for Mono.Android's Android.Content.Context (the older app's members): the layout inflater and location
// services, strings by resource id, and the app's runtime permissions (this device has granted the app none).
using Android.Content.PM;

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";

		public string GetString(int resId) => Resources.GetString(resId);

		public Permission CheckSelfPermission(string permission) => Permission.Denied;
	}
}

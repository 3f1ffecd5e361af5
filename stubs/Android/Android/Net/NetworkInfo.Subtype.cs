// Stand-in for Mono.Android's Android.Net.NetworkInfo (the older app's members): this machine's
// network has no mobile subtype, so its subtype name is empty, as Android's is for Wi-Fi.
namespace Android.Net
{
	public partial class NetworkInfo : Android.OS.IParcelable
	{
		public string SubtypeName => string.Empty;
	}
}

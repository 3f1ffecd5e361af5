// Stand-in for Xamarin.Google.Android.Material's Google.Android.Material.Color namespace (MaterialColors):
// the head imports the namespace only.
namespace Google.Android.Material.Color
{
	public partial class MaterialColors : Java.Lang.Object
	{
	}
}

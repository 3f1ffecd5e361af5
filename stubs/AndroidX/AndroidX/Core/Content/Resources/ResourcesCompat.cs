// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.Resources namespace (ResourcesCompat): the
// head imports the namespace and calls none of its members.
namespace AndroidX.Core.Content.Resources
{
	public partial class ResourcesCompat : Java.Lang.Object
	{
	}
}

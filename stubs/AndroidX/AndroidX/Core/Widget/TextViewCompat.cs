// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Widget namespace (TextViewCompat): the head imports
// the namespace and calls none of its members.
namespace AndroidX.Core.Widget
{
	public partial class TextViewCompat : Java.Lang.Object
	{
	}
}

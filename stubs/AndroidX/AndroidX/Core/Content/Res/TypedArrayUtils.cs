// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.Res namespace (TypedArrayUtils): the head
// imports the namespace and calls none of its members.
namespace AndroidX.Core.Content.Res
{
	public partial class TypedArrayUtils : Java.Lang.Object
	{
	}
}

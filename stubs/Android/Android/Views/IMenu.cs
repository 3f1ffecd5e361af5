// Stand-in for Mono.Android's Android.Views.IMenu: a menu's items.
namespace Android.Views
{
	public partial interface IMenu : Android.Runtime.IJavaObject
	{
		IMenuItem FindItem(int id);
	}
}

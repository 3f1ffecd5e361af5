// Stand-in for Mono.Android's Android.Views.IMenuItem: a menu item's id, title and icon.
namespace Android.Views
{
	public partial interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);
	}
}

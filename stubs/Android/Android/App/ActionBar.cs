// Stand-in for Mono.Android's Android.App.ActionBar: an activity's action bar, shown or hidden (nothing is drawn).
namespace Android.App
{
	public partial class ActionBar : Java.Lang.Object
	{
		public bool IsShowing { get; private set; } = true;

		public void Show() => IsShowing = true;

		public void Hide() => IsShowing = false;
	}
}

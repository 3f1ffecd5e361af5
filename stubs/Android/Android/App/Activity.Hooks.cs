// Stand-in for Mono.Android's Android.App.Activity (the older app's members): its action bar, the resume, leave-hint and low-memory
// hooks, key events dispatched to OnKeyDown/OnKeyUp, and starting an activity for a result with options.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		ActionBar _actionBar;

		public ActionBar ActionBar => _actionBar ??= new ActionBar();

		protected virtual void OnPostResume() { }

		protected virtual void OnUserLeaveHint() { }

		public virtual void OnLowMemory() { }

		/// <summary>As Android's: a key down goes to OnKeyDown, a key up to OnKeyUp.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e) =>
			e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);

		public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => StartActivityForResult(intent, requestCode);
	}
}

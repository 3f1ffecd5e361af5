// Stand-in for Mono.Android's Android.Views.ActionMode: a contextual action bar; views ask their
// parents for one (no window here shows one).
namespace Android.Views
{
	public abstract partial class ActionMode : Java.Lang.Object
	{
		public abstract void Finish();

		public interface ICallback : Android.Runtime.IJavaObject
		{
			bool OnActionItemClicked(ActionMode mode, IMenuItem item);
			bool OnCreateActionMode(ActionMode mode, IMenu menu);
			void OnDestroyActionMode(ActionMode mode);
			bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}
}

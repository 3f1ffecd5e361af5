// Stand-in for the Support Library's Android.Support.V4.App.DialogFragment (dismissal): as Android's, the fragment
// listens to its dialog's dismissal and then leaves its manager, so a dialog closed by one of its buttons is no
// longer found under its tag.
using Android.Content;

namespace Android.Support.V4.App
{
	public partial class DialogFragment : IDialogInterfaceOnDismissListener
	{
		public virtual void OnDismiss(IDialogInterface dialog) => FragmentManager?.RemoveTagged(this);
	}
}

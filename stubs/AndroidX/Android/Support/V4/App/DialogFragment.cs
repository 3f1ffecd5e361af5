// Stand-in for the Xamarin Android Support Library's Android.Support.V4.App.DialogFragment: a fragment that shows
// the dialog its OnCreateDialog makes.
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V4.App
{
	public partial class DialogFragment : Fragment
	{
		public DialogFragment() { }
		protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Android.App.Dialog Dialog { get; private set; }

		public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);

		/// <summary>Keeps the fragment under the tag, makes the dialog, lets the fragment's view be created over it, and shows it.</summary>
		public void Show(AndroidX.Fragment.App.FragmentManager manager, string tag)
		{
			manager?.AddTagged(tag, this);
			FragmentManager = manager;
			Dialog = OnCreateDialog(null);
			Dialog.SetOnDismissListener(this);
			OnCreateView(null, null, null);
			Dialog.Show();
		}
	}
}

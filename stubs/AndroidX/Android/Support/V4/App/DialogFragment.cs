// Stand-in for the Android Support Library's Android.Support.V4.App.DialogFragment: shown by adding it to a
// fragment manager under a tag, dismissed by taking it out again; nothing is drawn.
using System;
using Android.Runtime;

namespace Android.Support.V4.App
{
	public partial class DialogFragment : Fragment
	{
		public DialogFragment() { }
		protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual void Show(FragmentManager manager, string tag) => manager.Add(this, tag);

		public virtual void Dismiss() => FragmentManager?.Remove(this);
	}
}

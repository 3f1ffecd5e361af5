// Stand-in for Mono.Android's Android.App.Dialog (the older app's members): the dismiss listener (told when a shown
// dialog is dismissed) and the key listener.
using Android.Content;

namespace Android.App
{
	public partial class Dialog
	{
		IDialogInterfaceOnDismissListener _dismissListener;

		public IDialogInterfaceOnKeyListener KeyListener { get; private set; }

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

		public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener) => KeyListener = onKeyListener;

		partial void OnDismissed() => _dismissListener?.OnDismiss(this);
	}
}

// Stand-in for Mono.Android's Android.App.Dialog (the older app's members): the dismiss listener (told when a shown
// dialog is dismissed), the key listener, and the view the dialog shows.
using Android.Content;

namespace Android.App
{
	public partial class Dialog
	{
		IDialogInterfaceOnDismissListener _dismissListener;

		public Android.Views.View ContentView { get; private set; }

		public IDialogInterfaceOnKeyListener KeyListener { get; private set; }

		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

		public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener) => KeyListener = onKeyListener;

		public void SetContentView(Android.Views.View view) => ContentView = view;

		partial void OnDismissed() => _dismissListener?.OnDismiss(this);
	}
}

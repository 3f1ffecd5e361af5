// Stand-in for Mono.Android's Android.Content.IDialogInterfaceOnKeyListener: told of a key pressed while a dialog
// is shown; returning true consumes it.
using Android.Views;

namespace Android.Content
{
	public interface IDialogInterfaceOnKeyListener
	{
		bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e);
	}
}

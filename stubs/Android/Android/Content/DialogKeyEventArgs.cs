// Stand-in for Mono.Android's Android.Content.DialogKeyEventArgs: a key pressed while a dialog is shown.
using System;
using Android.Views;

namespace Android.Content
{
	public class DialogKeyEventArgs : EventArgs
	{
		public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
		{
			Handled = handled;
			KeyCode = keyCode;
			Event = e;
		}

		public bool Handled { get; set; }

		public Keycode KeyCode { get; }

		public KeyEvent Event { get; }
	}
}

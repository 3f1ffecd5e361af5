// Stand-in for Mono.Android's Android.Content.DialogClickEventArgs: the button of a dialog that was pressed.
using System;

namespace Android.Content
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}

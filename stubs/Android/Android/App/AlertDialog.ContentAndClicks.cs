// Stand-in for Mono.Android's Android.App.AlertDialog (the members Ralmetra.Mobile.Dialogs.Android's dialog fragments use): a content view or
// a list of items in place of the message, whether Back cancels it, and a press of one of its buttons or items (the
// host's tap), which runs what the dialog was given for it and closes the dialog.
using Android.Content;
using Android.Views;

namespace Android.App
{
	public partial class AlertDialog
	{
		IDialogInterfaceOnClickListener _itemsListener;

		public View View { get; private set; }

		public string[] Items { get; private set; }

		/// <summary>A button (DialogInterface's -1 positive, -2 negative, -3 neutral) or, from 0, an item is pressed.</summary>
		public void Click(int which)
		{
			if (which >= 0)
			{
				_itemsListener?.OnClick(this, which);
			}
			else if (_buttons.TryGetValue(which, out var button))
			{
				button.Click?.Invoke(this, which);
			}

			Dismiss();
		}

		public partial class Builder
		{
			public Builder SetView(View view) { _dialog.View = view; return this; }

			public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener)
			{
				_dialog.Items = items;
				_dialog._itemsListener = listener;
				return this;
			}

			public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }
		}
	}
}

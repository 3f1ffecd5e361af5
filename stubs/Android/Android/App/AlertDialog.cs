// Stand-in for Mono.Android's Android.App.AlertDialog: a dialog with a title, message, icon and up to three
// buttons; keeps them (texts of resource ids read from the context's resources) with what each button runs.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public partial class AlertDialog : Dialog
	{
		readonly Dictionary<int, (string Text, Action<IDialogInterface, int> Click)> _buttons = new Dictionary<int, (string, Action<IDialogInterface, int>)>();

		public AlertDialog(Context context) : base(context) { }

		public string Message { get; private set; }

		public int Icon { get; private set; }

		public void SetMessage(string message) => Message = message;

		public partial class Builder
		{
			readonly Context _context;
			readonly AlertDialog _dialog;

			public Builder(Context context)
			{
				_context = context;
				_dialog = new AlertDialog(context);
			}

			string Text(int resId) => _context.Resources.GetString(resId);

			public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }

			public Builder SetMessage(string message) { _dialog.Message = message; return this; }

			public Builder SetMessage(int messageId) => SetMessage(Text(messageId));

			public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());

			public Builder SetIcon(int iconId) { _dialog.Icon = iconId; return this; }

			Builder SetButton(int which, string text, Action<IDialogInterface, int> click)
			{
				_dialog._buttons[which] = (text, click);
				return this;
			}

			public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Positive, text, (d, w) => listener?.OnClick(d, w));

			public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => SetPositiveButton(Text(textId), listener);

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, Text(textId), (d, w) => handler?.Invoke(d, new DialogClickEventArgs(w)));

			public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Negative, text, (d, w) => listener?.OnClick(d, w));

			public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) => SetNegativeButton(Text(textId), listener);

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, Text(textId), (d, w) => handler?.Invoke(d, new DialogClickEventArgs(w)));

			public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Neutral, text, (d, w) => listener?.OnClick(d, w));

			public Builder SetNeutralButton(int textId, IDialogInterfaceOnClickListener listener) => SetNeutralButton(Text(textId), listener);

			public AlertDialog Create() => _dialog;
		}
	}
}

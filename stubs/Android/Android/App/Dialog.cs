// Stand-in for Mono.Android's Android.App.Dialog: a window over the activity; keeps its title, whether it is shown
// and whether a touch outside or Back cancels it (nothing is drawn).
using System;
using Android.Content;

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public string Title { get; private set; }

		public bool IsShowing { get; private set; }

		public bool Cancelable { get; private set; } = true;

		public bool CanceledOnTouchOutside { get; private set; } = true;

		/// <summary>Raised for a key pressed while the dialog is shown; a handler that sets Handled keeps it from the dialog.</summary>
		public event EventHandler<DialogKeyEventArgs> KeyPress;

		public virtual void SetTitle(string title) => Title = title;

		public void SetCancelable(bool flag) => Cancelable = flag;

		public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

		public void Show() => IsShowing = true;

		public void Dismiss()
		{
			var wasShowing = IsShowing;
			IsShowing = false;
			if (wasShowing)
				OnDismissed();
		}

		partial void OnDismissed();

		public void Cancel() => Dismiss();
	}
}

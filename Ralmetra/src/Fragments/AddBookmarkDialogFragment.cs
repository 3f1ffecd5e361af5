/*
 * Shows a dialog that asks for a bookmark name at the document's last reading position, checks the
 * name, stores the bookmark and reports the result to a handler through a copy of
 * onPressedMessage. A button click only records which button was pressed and closes the dialog.
 * The dismiss listener then either saves the bookmark and sends the OK message, sends the cancel
 * message, or shows the dialog again after an error toast. The Back key takes its own path: it
 * sends the cancel message itself and clears _clicked, so the dismiss listener does nothing more.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.I10n;
using Ralmetra.Reader.Utils.Db;
using Android.Content;
using Android.Runtime;
using View = global::Android.Views.View;
using Locale = global::Ralmetra.Reader.I10n.Locale;

namespace Ralmetra.Fragments
{
	public class AddBookmarkDialogFragment : OkDialogFragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnClickListener
	{
		public new const String Tag = "AddBookmarkDialogFragment";

		public new const int CANCEL_BUTTON = 2131558410;

		protected new const String VersionInfoIdStateKey = "version_info_id";

		private EditText _editText;
		/// <summary>
		/// OnClick sets _canceled and _clicked, and OnDismiss reads them. A dismiss with _clicked
		/// false, as after Back, is ignored.
		/// </summary>
		private bool _canceled;
		private bool _clicked;

		private VersionInfo _versionInfo;
		private IBookmark _bookmark;

		public AddBookmarkDialogFragment() : base() { }

		public AddBookmarkDialogFragment(IntPtr ptr, JniHandleOwnership own) : base(ptr, own) { }

		public AddBookmarkDialogFragment(VersionInfo vi) : base(null, null, 0, global::Android.Resource.String.Ok)
		{
			_versionInfo = vi;
			CreateBookmarkObject();
		}

		#region methods
		/// <summary>
		/// Each call makes a fresh bookmark with a new random GUID, the document's default bookmark
		/// name and the last access position as its start.
		/// </summary>
		private void CreateBookmarkObject()
		{
			_bookmark = UserItemFactory.CreateBookmark(_versionInfo, Guid.NewGuid().ToString());
			_bookmark.Name = UserItemFactory.Bookmarks.getDefaultBookmarkName(_versionInfo);
			_bookmark.TextStart = _versionInfo.LastAccessPosition.Value;
		}

		#endregion

		#region Life Cycle
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Touching outside is disabled, so the dialog closes only through its buttons or
			// through the Back key handled in Dialog_KeyPress.
			Dialog.SetCanceledOnTouchOutside(false);
			Dialog.KeyPress += new EventHandler<DialogKeyEventArgs>(Dialog_KeyPress);
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			RestoreState(savedInstanceState);

			// A recreated fragment comes back through the parameterless constructor, so the
			// document is reloaded by its saved id and a new bookmark is built. The field then
			// starts again from the default name.
			if (savedInstanceState != null)
			{
				_versionInfo = VersionInfo.getById(savedInstanceState.GetLong(VersionInfoIdStateKey));
				CreateBookmarkObject();
			}

			_editText = new EditText(Activity);
			_editText.Text = _bookmark.Name;
			AlertDialog.Builder builder = new AlertDialog.Builder(new ContextThemeWrapper(Activity, 2131361801));

			builder.SetTitle(Locale.getText("add_bookmark"));
			builder.SetView(_editText);
			builder.SetPositiveButton(global::Android.Resource.String.Ok, this);
			builder.SetNegativeButton(global::Android.Resource.String.Cancel, this);

			AlertDialog dialog = (AlertDialog)builder.Create();
			dialog.SetOnDismissListener(this);

			return dialog;
		}

		#endregion

		#region events

		void Dialog_KeyPress(object sender, DialogKeyEventArgs e)
		{
			// Reacting only on key-up means one Back press runs this once rather than once for
			// down and once for up.
			if (e.KeyCode == Keycode.Back && e.Event.Action == KeyEventActions.Up)
			{
				_clicked = false;
				FireCancelPressed();

				Dismiss();
			}
		}

		#endregion

		#region Overrides

		public override void OnSaveInstanceState(Bundle instanceState)
		{
			// Saving only the document id is enough, because OnCreateDialog rebuilds the bookmark
			// from it.
			instanceState.PutLong(VersionInfoIdStateKey, _versionInfo.Id);
			base.OnSaveInstanceState(instanceState);
		}


		protected new void FireCancelPressed()
		{
			// _canceled is set before the target check, so it is recorded even when there is no
			// handler to notify.
			_canceled = true;

			if (onPressedMessage == null || onPressedMessage.Target == null)
				return;

			Message message = Message.Obtain(onPressedMessage);
			message.Arg1 = Type;
			message.Arg2 = CANCEL_BUTTON;

			AddLongValuesToMessage(message);

			message.SendToTarget();
		}

		protected override void FireOkPressed()
		{
			if (onPressedMessage == null || onPressedMessage.Target == null)
			{
				return;
			}

			string text = _bookmark.Name;

			Message message = Message.Obtain(onPressedMessage);
			message.Arg1 = Type;
			message.Arg2 = OK_BUTTON;
			AddLongValuesToMessage(message);
			// The name sent is the one already stored on _bookmark, which OnDismiss sets from the
			// text field just before calling this.
			message.Data.PutString("text", text);

			message.SendToTarget();
		}

		#endregion

		#region IDialogInterfaceOnDismissListener
		void IDialogInterfaceOnDismissListener.OnDismiss(IDialogInterface dialog)
		{
			if (!_clicked)
			{
				return;
			}

			if (!_canceled)
			{
				var text = _editText.Text;
				string errorMessage = null;
				if (String.IsNullOrWhiteSpace(text))
				{
					errorMessage = Locale.getText("bookmark_enter_name");
				}
				// Both checks run in order, so a name that fails both shows the duplicate message.
				if (UserItemFactory.Bookmarks.exists(_versionInfo, text))
				{
					errorMessage = GetString(2131165539);
				}

				if (errorMessage != null)
				{
					if (Activity != null &&
						!Activity.IsFinishing)
					{
						Toast.MakeText(Activity, errorMessage, ToastLength.Short).Show();
					}
					// Resetting the flags and calling Show keeps the dialog up for another try.
					// The return skips dismissing the fragment.
					_canceled = false;
					_clicked = false;

					((AlertDialog)dialog).Show();
					return;
				}

				_bookmark.Name = text;
				UserItem.update(NotesTab.BOOKMARKS, _bookmark);
				FireOkPressed();
			}
			else
			{
				FireCancelPressed();
			}

			Dismiss();
		}
		#endregion

		#region IDialogInterfaceOnClickListener
		public new void OnClick(IDialogInterface dialog, int which)
		{
			// Any button other than the positive one counts as cancel.
			_canceled = !(which == (int)DialogButtonType.Positive);
			_clicked = true;

			dialog.Dismiss();
		}

		#endregion
	}
}

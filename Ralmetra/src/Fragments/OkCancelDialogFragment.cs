/*
 * Extends OkDialogFragment with a Cancel button. The dialog is built from the inherited title,
 * message, icon and positive button text. The negative button sends a copy of the inherited
 * onPressedMessage with CANCEL_BUTTON in Arg2, so the receiving handler can tell which button was
 * pressed.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.App;
using Android.Views;

namespace Ralmetra.Fragments
{
	public class OkCancelDialogFragment : OkDialogFragment
	{
		public const int CANCEL_BUTTON = Resource.Id.DialogOkCancelCancelButton;

		public OkCancelDialogFragment()
			: base()
		{ }

		public OkCancelDialogFragment(System.IntPtr ptr, global::Android.Runtime.JniHandleOwnership own)
			: base(ptr, own)
		{ }

		public OkCancelDialogFragment(string msg, string title = null,
			int icon = global::Android.Resource.Drawable.IcDialogAlert, int positiveBtnStringId = global::Android.Resource.String.Ok)
			: base(msg, title, icon, positiveBtnStringId)
		{ }

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// Called before the builder reads _title, _msg, _icon and _positiveBtnStringId.
			RestoreState(savedInstanceState);
			var builder = new AlertDialog.Builder(new ContextThemeWrapper(Activity, Resource.Style.TransparentDialogTheme));

			builder.SetTitle(_title);
			builder.SetMessage(_msg);
			builder.SetIcon(_icon);
			builder.SetPositiveButton(_positiveBtnStringId, (s, e) => { FireOkPressed(); });
			builder.SetNegativeButton(global::Android.Resource.String.Cancel, (s, e) => { FireCancelPressed(); });

			return builder.Create();
		}

		protected void FireCancelPressed()
		{
			// Nothing is sent when there is no message or the message has no target handler.
			if (null == onPressedMessage || null == onPressedMessage.Target)
			{
				return;
			}

			// Obtain returns a copy of the template, so the stored onPressedMessage can be used
			// again for later presses.
			var msg = Message.Obtain(onPressedMessage);

			msg.Arg1 = Type;
			msg.Arg2 = CANCEL_BUTTON;

			AddLongValuesToMessage(msg);

			msg.SendToTarget();
		}
	}
}

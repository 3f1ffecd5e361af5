/*
 * Shows an alert dialog with a title, an HTML message, an icon and one positive button, and
 * reports a press by sending a copy of a caller-supplied Message to that message's handler. The
 * fields set through the constructor, SetCallback, Type and StoreLong are written in
 * OnSaveInstanceState and read back by RestoreState in OnCreateDialog, so they survive recreation.
 * Subclasses reuse RestoreState, AddLongValuesToMessage and these fields to add buttons.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.App;
using Android.Text;
using Android.Views;
using System;
using Android.Runtime;

namespace Ralmetra.Fragments
{
	public class OkDialogFragment : global::Android.Support.V4.App.DialogFragment
	{
		protected const string TitleState = "title";
		protected const string MessageState = "message";
		protected const string IconState = "icon";
		protected const string CallbackState = "callback";
		protected const string TypeState = "type";
		protected const string PositiveBtnStringIdState = "positive_btn_string_id";

		protected string _title;
		protected string _msg;
		protected int _icon;
		protected int _type;
		protected int _positiveBtnStringId;
		/// <summary>
		/// A template; each press sends a new copy, so the stored message is never sent itself.
		/// </summary>
		protected Message onPressedMessage;

		/// <summary>
		/// Optional extra for the press message; while it is null nothing is added.
		/// </summary>
		private long? longValue = null;

		/// <summary>
		/// The same key is used in saved state and in the press message's Data bundle.
		/// </summary>
		public const string LongData = "long";

		/// <summary>
		/// A resource id used as Arg2, so the handler can tell this button from the cancel button
		/// of the subclass.
		/// </summary>
		public const int OK_BUTTON = Resource.Id.DialogOkOkButton;

		/// <summary>
		/// Leaves every field at its default; on recreation RestoreState fills them from saved
		/// state.
		/// </summary>
		public OkDialogFragment()
		{ }

		public OkDialogFragment(System.IntPtr ptr, global::Android.Runtime.JniHandleOwnership own)
			: base(ptr, own)
		{ }

		public OkDialogFragment(string msg, string title = null,
			int icon = global::Android.Resource.Drawable.IcDialogAlert, int positiveBtnStringId = global::Android.Resource.String.Ok)
		{
			_msg = msg;
			_title = title;
			_icon = icon;
			_positiveBtnStringId = positiveBtnStringId;
		}

		public override global::Android.Views.View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			// Touching outside does not close the dialog, but the Back key is not blocked here.
			Dialog.SetCanceledOnTouchOutside(false);
			return base.OnCreateView(p0, p1, p2);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// Runs before the builder, so a recreated dialog shows the saved title, message and
			// icon rather than defaults.
			RestoreState(savedInstanceState);
			var builder = new AlertDialog.Builder(new global::Android.Views.ContextThemeWrapper(Activity, Resource.Style.TransparentDialogTheme));

			builder.SetTitle(_title);
			if (null != _msg)
			{
				// The message is interpreted as HTML, so markup in it is rendered.
				builder.SetMessage((Java.Lang.ICharSequence)Html.FromHtml(_msg));
			}
			builder.SetIcon(_icon);
			builder.SetPositiveButton(_positiveBtnStringId, (s, e) => { FireOkPressed(); });

			return builder.Create();
		}

		/// <summary>
		/// A message with no target handler makes presses do nothing.
		/// </summary>
		public void SetCallback(Message msg)
		{
			onPressedMessage = msg;
		}

		protected void RestoreState(Bundle savedInstanceState)
		{
			if (savedInstanceState != null)
			{
				_type = savedInstanceState.GetInt(TypeState);
				_title = savedInstanceState.GetString(TitleState);
				_msg = savedInstanceState.GetString(MessageState);
				_icon = savedInstanceState.GetInt(IconState);
				_positiveBtnStringId = savedInstanceState.GetInt(PositiveBtnStringIdState);
				// Restores the callback message, which is saved as a Parcelable.
				onPressedMessage = (Message)savedInstanceState.GetParcelable(CallbackState);

				// -1 marks "no stored value", so a real value of -1 cannot survive a restore.
				long longStored = savedInstanceState.GetLong(LongData, -1);
				if (longStored != -1)
				{
					longValue = longStored;
				}
			}
		}

		public void StoreLong(long value)
		{
			longValue = value;
		}

		public void ClearLong()
		{
			longValue = null;
		}

		protected void AddLongValuesToMessage(Message msg)
		{
			if (longValue.HasValue)
			{
				// The value reaches the handler in the message's Data bundle under LongData.
				msg.Data.PutLong(LongData, longValue.Value);
			}
		}

		/// <summary>
		/// Sent as Arg1 of the press message and saved with the dialog's state.
		/// </summary>
		public int Type
		{
			set
			{
				_type = value;
			}
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Does nothing when no callback is set; Arg1 carries Type, and Arg2 carries OK_BUTTON.
		/// </summary>
		protected virtual void FireOkPressed()
		{
			if (null == onPressedMessage || null == onPressedMessage.Target)
			{
				return;
			}

			var msg = Message.Obtain(onPressedMessage);

			msg.Arg1 = Type;
			msg.Arg2 = OK_BUTTON;

			AddLongValuesToMessage(msg);

			msg.SendToTarget();
		}

		public override void OnSaveInstanceState(Bundle instanceState)
		{
			instanceState.PutString(TitleState, _title);
			instanceState.PutString(MessageState, _msg);
			instanceState.PutInt(IconState, _icon);
			instanceState.PutInt(TypeState, _type);
			instanceState.PutInt(PositiveBtnStringIdState, _positiveBtnStringId);

			// The callback and long value are written only when set; on restore a missing callback
			// reads back as null and a missing long leaves longValue unchanged.
			if (null != onPressedMessage)
			{
				instanceState.PutParcelable(CallbackState, onPressedMessage);
			}

			if (longValue.HasValue)
			{
				instanceState.PutLong(LongData, longValue.Value);
			}

			base.OnSaveInstanceState(instanceState);
		}
	}
}

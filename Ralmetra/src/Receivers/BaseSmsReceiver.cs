/*
 * Broadcast receiver base that ignores every intent other than the SMS-received action. It decodes
 * the first PDU in the extras into an SmsMessage and passes it to the subclass hook OnSmsReceived.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Telephony;
using SmsMessage = Android.Telephony.SmsMessage;
using Java.Lang;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Receivers
{
	using Log = Ralmetra.Core.Utils.Diag.Log;

	public abstract class BaseSmsReceiver : BroadcastReceiver
	{
		protected const string PdusExtra = "pdus";

		internal const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

		protected abstract void OnSmsReceived(SmsMessage message);

		public override void OnReceive(Context context, Intent intent)
		{
			var action = intent.Action;
			if (action != SmsReceivedAction)
			{
				return;
			}

			Bundle bundle = intent.Extras;
			if (bundle != null)
			{
				// retrieve the SMS using the pdus keyword
				Java.Lang.Object[] pdus = null;
				try
				{
					pdus = (Java.Lang.Object[])bundle.Get(PdusExtra);
				}
				catch (System.InvalidCastException)
				{
					return;
				}

				if (pdus.Length == 0)
				{
					return;
				}

				// Only the first PDU is decoded. For a message sent in several parts, the later
				// parts are not read.
				SmsMessage message = SmsMessage.CreateFromPdu((byte[])pdus[0]);
				if (message != null)
				{
					Log.Warning(this, "Got SMS from {0}", message.DisplayOriginatingAddress);

					OnSmsReceived(message);
				}
			}
		}
	}
}

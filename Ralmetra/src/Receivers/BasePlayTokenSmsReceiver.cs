/*
 * Lets an SMS reach token parsing only when its originating address equals one of two fixed sender
 * values. Messages with no sender, or any other sender, are dropped.
 */
using System;
using Android.Telephony;
using SmsMessage = Android.Telephony.SmsMessage;

namespace Ralmetra.Receivers
{
	public abstract class BasePlayTokenSmsReceiver : BaseTokenSmsReceiver
	{
		public BasePlayTokenSmsReceiver(Listener listener) : base(listener)
		{
		}

		protected override void OnSmsReceived(SmsMessage message)
		{
			if (String.IsNullOrEmpty(message.DisplayOriginatingAddress))
			{
				return;
			}

			if (message.DisplayOriginatingAddress == "PLAY" ||
				message.DisplayOriginatingAddress == "220")
			{
				base.OnSmsReceived(message);
			}
		}
	}
}

/*
 * Turns a received SMS body into a token through the subclass's ParseToken and passes it to the
 * listener given at construction.
 */
using System;
using Ralmetra.Core.Utils.Diag;
using Android.Telephony;
using SmsMessage = Android.Telephony.SmsMessage;

namespace Ralmetra.Receivers
{
	public abstract class BaseTokenSmsReceiver : BaseSmsReceiver
	{
		private Listener listener;

		public BaseTokenSmsReceiver(Listener listener)
		{
			this.listener = listener;
		}

		protected override void OnSmsReceived(SmsMessage message)
		{
			String token;
			// Parsing runs even when the listener is null, but then nothing is reported.
			if (TryParseToken(message.DisplayMessageBody, out token) &&
				listener != null)
			{
				listener.OnTokenReceived(token);
			}
		}

		/// <summary>
		/// ParseToken reports a malformed body by throwing UnexpectedTokenException, and this turns
		/// that into a false result. Other exceptions propagate.
		/// </summary>
		protected bool TryParseToken(String message, out String token)
		{
			try
			{
				token = ParseToken(message);
				return true;
			}
			catch (UnexpectedTokenException)
			{
				token = null;
				return false;
			}
		}

		protected abstract String ParseToken(String message);
		public class UnexpectedTokenException : Exception
		{
			public UnexpectedTokenException() { }
		}

		public interface Listener
		{
			void OnTokenReceived(String token);
		}
	}
}

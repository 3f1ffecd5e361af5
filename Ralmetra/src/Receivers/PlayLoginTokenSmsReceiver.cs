/*
 * Splits the text before the fixed marker on spaces, dropping empty pieces, and returns the last
 * word. For example, "Login code  5678" followed by the marker yields "5678".
 */
using System;
using System.Linq;

namespace Ralmetra.Receivers
{
	public class PlayLoginTokenSmsReceiver : BasePlayTokenSmsReceiver
	{
		public PlayLoginTokenSmsReceiver(Listener listener) : base(listener)
		{
		}

		protected override String ParseToken(String message)
		{
			if (String.IsNullOrEmpty(message))
			{
				return null;
			}

			int pinEndIndex = message.IndexOf(" www.reader.example");
			if (pinEndIndex == -1)
			{
				throw new UnexpectedTokenException();
			}

			String codeMessage = message.Substring(0, pinEndIndex);
			var parts = codeMessage.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// A prefix of spaces only, or a body that starts with the marker, leaves no parts and
			// is rejected.
			if (parts.Length > 0)
			{
				return parts.LastOrDefault();
			}
			else
			{
				throw new UnexpectedTokenException();
			}
		}
	}
}

/*
 * Takes the last space-separated word before the fixed marker text and strips dots from both ends.
 * For example, "Code is 1234." followed by the marker yields "1234".
 */
using System;

namespace Ralmetra.Receivers
{
	public class PlayActivationTokenSmsReceiver : BasePlayTokenSmsReceiver
	{
		public PlayActivationTokenSmsReceiver(Listener listener) : base(listener)
		{
		}

		protected override string ParseToken(String message)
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
			int tokenBeginIndex = codeMessage.LastIndexOf(' ');
			// Throws when the prefix has no space, or when the space is its last character and no
			// token follows.
			if (tokenBeginIndex == -1 || tokenBeginIndex >= codeMessage.Length - 1)
			{
				throw new UnexpectedTokenException();
			}

			return codeMessage.Substring(tokenBeginIndex + 1, codeMessage.Length - tokenBeginIndex - 1).Trim('.');
		}
	}
}

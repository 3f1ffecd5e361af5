/*
 * Exception that wraps a failure while reading stats, with a fixed message.
 */
using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
	public class ReadLocationException : Exception
	{
		public ReadLocationException(Exception e)
			: base("Cannot read stats", e)
		{
		}
	}
}

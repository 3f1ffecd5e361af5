/*
 * Two exception types: one naming an unrecognized file extension in its message, one wrapping a
 * serial-number failure as its required inner exception.
 */
using System;

namespace Ralmetra.Mobile.Kindle.Exceptions
{
	public class UnknownReadLocationFileException : Exception
	{
		public UnknownReadLocationFileException(string fileExtension) : base($"Unknown file extension {fileExtension}")
		{
		}
	}

	public class KindleSerialNumberManagerException : Exception
	{
		public KindleSerialNumberManagerException(Exception e) : base("Error during handling serial number", e)
		{
			// The base constructor has already taken e, so this check throws afterwards when e is
			// null.
			if (e is null)
			{
				throw new ArgumentNullException(nameof(e));
			}
		}
	}
}

/*
 * Defines a base exception for external token failures and a subtype for when no token is
 * available, both constructed only within this assembly.
 */
using System;

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
	public class ExternalTokenException : Exception
	{
		internal ExternalTokenException(string msg) : base(msg) { }
	}

	public class ExternalTokenUnavailableException : ExternalTokenException
	{
		internal ExternalTokenUnavailableException(string msg) : base(msg) { }
	}
}

/*
 * Thrown by the AbstractAuthRequest session setter when the id is not 32 characters long.
 */
using System;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class InvalidSessionIdException : Exception
	{
		internal InvalidSessionIdException (string msg) : base (msg) {}
	}
}

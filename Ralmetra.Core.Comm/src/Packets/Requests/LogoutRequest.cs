/*
 * Sends a logout whose body is only the session id, with the length fixed at 32 when built. The
 * reader constructor reads back just that session id.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class LogoutRequest : AbstractAuthRequest
	{
		public LogoutRequest()
		{
			this.Type = (short)Enums.Commands.LOGOUT;
			base.Length = 32u;
		}
		public LogoutRequest(BinaryReader reader)
		{
			base.ReadSessionId(reader);
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Flush();
		}
	}
}

using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Keeps a session alive; the body is the session id only.
	/// </summary>
	public class KeepAliveRequest : AbstractAuthRequest
	{
		public KeepAliveRequest()
		{
			base.Length = 32u;
			this.Type = (short)Enums.Commands.KEEP_ALIVE;
		}

		internal KeepAliveRequest(BinaryReader reader)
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

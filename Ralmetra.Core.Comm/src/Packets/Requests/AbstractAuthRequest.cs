/*
 * Base for requests that carry a 32-character session id, which subclasses read and write as a raw
 * 32-byte UTF-8 block and which ToString reports with the protocol version.
 */
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public abstract class AbstractAuthRequest : Packet, ISessionRequest
	{
        protected string sessionId;

		public string SessionId 
		{
			get { return sessionId; }
			set 
			{ 
				sessionId = value;
				if (sessionId.Length != 32)
				{
					throw new InvalidSessionIdException ("Session length should be 32 characters, not " + sessionId.Length);
				}
			}
		}

		public AbstractAuthRequest () {}

		protected virtual void ReadSessionId (BinaryReader reader)
		{
			// Exactly 32 bytes are taken, the length the setter demands; the field is assigned
			// directly, so no length check runs on read.
			byte[] buff = reader.ReadBytes (32);
			sessionId = Encoding.UTF8.GetString (buff, 0, buff.Length);
		}
		
		protected virtual void WriteSessionId (BinaryWriter writer)
		{
			writer.Write(Encoding.UTF8.GetBytes(sessionId));
		}
		
		public override string ToString()
		{
			return string.Format("packet [{0} v{1}] sessionId = {2}", GetType().Name, (Enums.Versions)ProtocolVersion, SessionId);
		}
	}
}

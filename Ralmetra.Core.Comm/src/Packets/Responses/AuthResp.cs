using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Answer to a login before the unlimited protocol: the 32-character session id.
    /// </summary>
    public class AuthResp : Packet
    {
        public string SessionId { get; set; }

        public AuthResp()
        {
            Length = 32;
            Type = (short)Enums.Commands.AUTH_OK;
        }

        internal AuthResp(BinaryReader reader)
        {
            var raw = reader.ReadBytes(32);
            SessionId = Encoding.UTF8.GetString(raw, 0, raw.Length);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(Encoding.UTF8.GetBytes(SessionId));
            writer.Flush();
        }
    }
}

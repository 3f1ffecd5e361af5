using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The newest core version the server offers.
    /// </summary>
    public sealed class CoreUpdateAvailableResp : Packet
    {
        public Int64 NewVersion { get; set; }

        public CoreUpdateAvailableResp()
        {
            Length = 8;
            Type = (short)Enums.Commands.CORE_UPD_AVAIL;
        }

        internal CoreUpdateAvailableResp(BinaryReader reader)
        {
            NewVersion = reader.ReadInt64();
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(NewVersion);
            writer.Flush();
        }
    }
}

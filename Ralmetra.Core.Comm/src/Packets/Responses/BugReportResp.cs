using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Whether the server took a bug report.
    /// </summary>
    public class BugReportResp : Packet
    {
        public bool OK { get; set; }

        public BugReportResp()
        {
            Length = 1;
            Type = (short)Enums.Commands.CRASH_REPORT_OK;
        }

        internal BugReportResp(BinaryReader reader)
        {
            OK = reader.ReadBoolean();
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(OK);
            writer.Flush();
        }
    }
}

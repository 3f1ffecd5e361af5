using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    ///<summary>
    /// A response sent by the Server in reply to a packet requesting an updater update.
    ///</summary>
    public sealed class UpdaterUpdateResp : AbstractStreamResponse
    {
        /// <summary>
        /// The version is written after the compression byte and before the streamed data.
        /// </summary>
        private Int64 updVer;

        ///<summary>
        /// If an update is available, returns a new version's number
        ///</summary>
        public Int64 DownloadedUpdaterVersion
        {
            get { return updVer; }
            set { updVer = value; }
        }

        ///<summary>
        /// Returns the length of the packet
        ///</summary>
        public override uint Length
        {
            get
            {
                // The extra 8 bytes are the Int64 version added on top of the stream response's
                // own length.
                return base.Length + 8; //+V = 8
            }
            protected set
            {
                base.Length = value;
            }
        }

        ///<summary>
        /// Default constructor
        ///</summary>
        public UpdaterUpdateResp()
        {
            // 1 is the compression-mode byte. The getter adds 8 on top of it.
            Length = 1;
            Type = (short)Enums.Commands.UPD;
        }

        internal UpdaterUpdateResp(BinaryReader reader)
        {
            // The read order must match ToStream: the mode byte, then the version, then the rest
            // of the stream as data.
            compressionMode = reader.ReadByte();
            updVer = reader.ReadInt64();
            // The reader's underlying stream is kept rather than copied, so it must stay open
            // while the data is consumed.
            dataStream = reader.BaseStream;
        }

        public override void ToStream(BinaryWriter writer)
        {
            // The header is written field by field here instead of through base.ToStream, so its
            // layout must be kept in step by hand.
            writer.Write(ProtocolVersion);
            writer.Write(Type);
            writer.Write(Length);
            writer.Write(compressionMode);
            writer.Write(updVer);
            writeDataStream(writer);
            writer.Flush();
        }
    }
}

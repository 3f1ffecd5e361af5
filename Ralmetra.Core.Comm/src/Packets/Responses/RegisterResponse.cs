using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    ///<summary>
    ///The Response for Register Packet consists of:
    /// - the DeviceId or 0 if the registration failed
    ///</summary>
    public class RegisterResponse : Packet
    {
        ///<summary>
        /// The Device Id obtained as a result of a Unique Device request
        /// or 0, if didn't succeed
        ///</summary>
        public Int64 DeviceId { get; set; }

        /// <summary>
        /// The payload is only the 8-byte Int64 DeviceId, so the length is fixed at 8 and ignores
        /// any value set.
        /// </summary>
        public override UInt32 Length
        {
            get { return 8; }
            protected set { base.Length = value; }
        }

        ///<summary>
        /// Constructor
        /// Initalizes the type of this packet
        ///</summary>
        public RegisterResponse()
        {
            Type = (short)Enums.Commands.REGISTER_OK;
        }

        /// <summary>
        /// Reads only the payload. The header is expected to have been consumed by the caller, and
        /// Type stays unset here.
        /// </summary>
        public RegisterResponse(BinaryReader reader)
        {
            DeviceId = reader.ReadInt64();
        }

        /// <summary>
        /// The header goes first via the base class, then the 8 payload bytes matching Length.
        /// </summary>
        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);

            writer.Write(DeviceId);
            writer.Flush();
        }
    }
}

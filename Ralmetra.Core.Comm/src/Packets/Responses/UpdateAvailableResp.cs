using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    ///<summary>
    /// A response sent by the Server in reply to several packets.
    /// It announces if an update for Ralmetra exists
    ///</summary>
    public sealed class UpdateAvailableResp : Packet
    {
        /// <summary>
        /// A single Int64 is the whole payload, matching Length = 8.
        /// </summary>
        private Int64 newVer;

        ///<summary>
        /// If an update is available, returns a new version's number
        ///</summary>
        public Int64 NewVersion
        {
            get { return newVer; }
            set { newVer = value; }
        }

        ///<summary>
        /// Default constructor
        ///</summary>
        public UpdateAvailableResp()
        {
            // Length is set to the fixed 8-byte payload before any serialization.
            Length = 8;
            Type = (short)Enums.Commands.UPD_AVAIL;
        }

        /// <summary>
        /// Reads the payload only, without the header, so Type is not set here.
        /// </summary>
        internal UpdateAvailableResp(BinaryReader reader)
        {
            newVer = reader.ReadInt64();
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);

            writer.Write(newVer);
            writer.Flush();
        }
    }
}

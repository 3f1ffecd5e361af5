using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Response to a device-code recovery exchange. Fields are serialized automatically in the
    /// order of the Props enum.
    /// </summary>
    public class RecoverDeviceCodeResponse : AutoSerializedPacket
    {
        ///<summary>
        /// A packet signifying a response to a packet exchanged while
        /// recovering the device code
        ///</summary>
        public RecoverDeviceCodeResponse()
        {
            // This constructor sets the type code directly. The other constructors take theirs
            // from the base class or from the stream.
            type = 16394;
        }

        public RecoverDeviceCodeResponse(int ver)
            : base(ver)
        {
        }

        ///<summary>
        /// Constructor
        /// Called only to create an instance, doesn't parse any data
        ///</summary>
        public RecoverDeviceCodeResponse(BinaryReader input, bool readInput)
            : base(input, readInput)
        {
        }

        public RecoverDeviceCodeResponse(BinaryReader input)
            : base(input)
        {
        }

        public RecoverDeviceCodeResponse(Packet basePacket, BinaryReader input)
            : base(basePacket, input)
        {
        }

        public RecoverDeviceCodeResponse(AutoSerializedPacket basePacket)
            : base(basePacket)
        {
        }

        /// <summary>
        /// The base serializer reads the property names from this enum. A property missing from
        /// Props is not sent or read.
        /// </summary>
        protected override System.Type PropertyList
        {
            get { return typeof (Props); }
        }

        public long DeviceId { get; set; }

        public long OldDeviceId { get; set; }

        public string OldDeviceCode { get; set; }

        /// <summary>
        /// The declaration order here fixes the wire order, so reordering or inserting members
        /// changes the format.
        /// </summary>
        enum Props
        {
            DeviceId,
            OldDeviceId,
            OldDeviceCode
        }
    }
}

using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// Extends the URL response with a success flag and the unlinked device ID.
    /// </summary>
    public sealed class UnblockDeviceResponse : AbstractUrlResponse
    {
        public UnblockDeviceResponse()
        {
            Type = (short)Enums.Commands.UNBLOCK_DEVICE;
        }

        internal UnblockDeviceResponse(BinaryReader reader)
            : base(reader)
        {
        }

        // true if the device was successfully unlinked
        public bool IsSuccess
        {
            // An absent field reads as false, so a reply without the flag counts as failure.
            get { return GetBool((ushort)UnblockDeviceResFields.IsSuccess, false); }
            set { PutBool((ushort)UnblockDeviceResFields.IsSuccess, value); }
        }

        // an id of a device that was unlinked from the user account
        public long DeviceId
        {
            // An absent field reads as 0.
            get { return GetLong((ushort)UnblockDeviceResFields.DeviceId, 0L); }
            set { PutLong((ushort)UnblockDeviceResFields.DeviceId, value); }
        }

        /// <summary>
        /// These values are the dictionary keys on the wire, so renumbering breaks compatibility.
        /// </summary>
        public enum UnblockDeviceResFields : ushort
        {
            IsSuccess,
            DeviceId,
        }
    }
}

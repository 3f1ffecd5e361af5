/*
 * Dictionary-based request naming a device to block; the device id is kept under the DeviceId key
 * and reads as 0 when absent.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class BlockDeviceRequest : AbstractDictionaryPacket
	{
		enum BlockDeviceReqFields : ushort
		{
			DeviceId
		}

		public long DeviceId
		{
			get { return GetLong((ushort) BlockDeviceReqFields.DeviceId, 0L); }
			set { PutLong((ushort) BlockDeviceReqFields.DeviceId, value); }
		}

		public BlockDeviceRequest()
		{
			Type = (short)Enums.Commands.BLOCK_DEVICE;
		}

		internal BlockDeviceRequest(BinaryReader reader)
			: base(reader)
		{
		}
	}
}

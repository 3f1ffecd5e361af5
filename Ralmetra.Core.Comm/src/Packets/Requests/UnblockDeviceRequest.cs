/*
 * Carries a request to unblock a device, naming the device and the admin user as two long fields
 * of the base dictionary packet, keyed by the enum below.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class UnblockDeviceRequest : AbstractDictionaryPacket
	{
		/// <summary>
		/// Keys 0 and 1, used by the properties below.
		/// </summary>
		private enum UnblockDeviceReqFields : ushort
		{
			DeviceId,
			AdminUserId
		}
		public long DeviceId
		{
			get
			{
				return base.GetLong((ushort)UnblockDeviceReqFields.DeviceId);
			}
			set
			{
				base.PutLong((ushort)UnblockDeviceReqFields.DeviceId, value);
			}
		}
		public long AdminUserId
		{
			get
			{
				return base.GetLong((ushort)UnblockDeviceReqFields.AdminUserId);
			}
			set
			{
				base.PutLong((ushort)UnblockDeviceReqFields.AdminUserId, value);
			}
		}
		public UnblockDeviceRequest()
		{
			// Only this constructor sets the command type; the reader overload adds nothing to the
			// base constructor.
			this.Type = (short)Enums.Commands.UNBLOCK_DEVICE;
		}
		internal UnblockDeviceRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

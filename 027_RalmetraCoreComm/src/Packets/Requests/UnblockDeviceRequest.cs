using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class UnblockDeviceRequest : AbstractDictionaryPacket
	{
		/// <summary>
		/// Keys 0 and 1 must stay in step with the getters' literal keys.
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
				return base.GetLong(0);
			}
			set
			{
				base.PutLong(0, value);
			}
		}
		public long AdminUserId
		{
			get
			{
				return base.GetLong(1);
			}
			set
			{
				base.PutLong(1, value);
			}
		}
		public UnblockDeviceRequest()
		{
			this.Type = (short)Enums.Commands.UNBLOCK_DEVICE;
		}
		internal UnblockDeviceRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

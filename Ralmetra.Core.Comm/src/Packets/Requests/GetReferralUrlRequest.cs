using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for the referral address of a device.
	/// </summary>
	public sealed class GetReferralUrlRequest : AbstractDictionaryPacket
	{
		private enum Fields : ushort
		{
			DeviceId
		}

		public GetReferralUrlRequest()
		{
			Type = (short)Enums.Commands.RETRIEVE_REFERRAL_URL;
		}

		internal GetReferralUrlRequest(BinaryReader reader) : base(reader)
		{
		}

		public long DeviceId
		{
			get { return GetLong((ushort)Fields.DeviceId); }
			set { PutLong((ushort)Fields.DeviceId, value); }
		}
	}
}

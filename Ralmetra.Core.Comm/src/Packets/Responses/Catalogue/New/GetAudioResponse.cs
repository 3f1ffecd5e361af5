/*
 * Response to a get-audio request carrying a BuyStatus byte, set to OK by the default constructor,
 * and an audio id under a private key that reads -1 when absent.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public class GetAudioResponse : ACatalogueNewResponse
	{
		private enum AudioData
		{
			AudioId = 9999,
		}

		public GetAudioResponse()
		{
			this.Type = CatalogueResponsesTypes.GET_AUDIO;
			this.Status = BuyStatus.OK;
		}

		public GetAudioResponse(BinaryReader input)
			: base(input)
		{
		}

		public BuyStatus Status
		{
			get { return (BuyStatus)this.GetByte(CatalogueData.BUY_STATUS); }
			set { this.PutByte(CatalogueData.BUY_STATUS, (byte)value); }
		}

		public long AudioId
		{
			get
			{
				return this.GetLong((ushort) AudioData.AudioId, -1);
			}
			set { this.PutLong((ushort) AudioData.AudioId, value); }
		}
	}
}

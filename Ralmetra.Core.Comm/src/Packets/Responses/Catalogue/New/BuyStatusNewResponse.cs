/*
 * Purchase status response whose BuyStatus is stored as a single byte, set to OK by the default
 * constructor.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public class BuyStatusNewResponse : ACatalogueNewResponse
	{
		public BuyStatusNewResponse()
		{
			this.Type = CatalogueResponsesTypes.BUY_STATUS_RESPONSE;
			this.Status = BuyStatus.OK;
		}

		public BuyStatusNewResponse(BinaryReader input) : base(input) 
		{
		}

		public BuyStatus Status
		{
			get
			{
				return (BuyStatus)this.GetByte(CatalogueData.BUY_STATUS);
			}
			set
			{
				this.PutByte(CatalogueData.BUY_STATUS , (byte) value);
			}
		}
	}
}

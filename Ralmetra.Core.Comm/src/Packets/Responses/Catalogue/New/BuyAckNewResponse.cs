/*
 * Purchase acknowledgement holding current and after-purchase balances as preformatted text plus
 * the currency, all in the inherited store. IsNotEnough is decided from that text alone, and
 * subclasses may override it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public class BuyAckNewResponse : ACatalogueNewResponse
	{
		public BuyAckNewResponse()
		{
			this.Type = CatalogueResponsesTypes.BUY_ACK_RESPONSE;
		}

		public BuyAckNewResponse(BinaryReader input) : base(input) 
		{
		}

		public string CurrentBalance
		{
			get
			{
				return this.GetString( CatalogueData.BALANCE_CURRENT_STRING );
			}
			set
			{
				this.PutString( CatalogueData.BALANCE_CURRENT_STRING, value );
			}
		}

		public string BalanceAfter
		{
			get
			{
				return this.GetString( CatalogueData.BALANCE_AFTER_STRING );
			}
			set
			{
				this.PutString( CatalogueData.BALANCE_AFTER_STRING, value );
			}
		}

		public virtual bool IsNotEnough
		{
			get
			{
				// Missing text or a leading minus counts as not enough, e.g. "-12,50" gives true
				// and "0,00" gives false.
				return string.IsNullOrEmpty(this.BalanceAfter) || this.BalanceAfter.StartsWith("-");
			}
		}

		/// <summary>
		/// Waluta, ktora nalezy wstawic w zarzadzaniu saldem
		/// </summary>
		public string Currency
		{
			get
			{
				return this.GetString( CatalogueData.CURRENCY );
			}
			set
			{
				this.PutString( CatalogueData.CURRENCY, value );
			}
		}
	}
}

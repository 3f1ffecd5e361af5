/*
 * Wraps the buy acknowledgement with the account figures shown before a purchase: decimal
 * balances, loyalty points, discount limits, an optional suggested payment method and an embedded
 * unlimited-package packet. Most properties map one-to-one onto keys of the inherited value store,
 * while lists and nested packets are kept there as byte arrays under their own keys. Extra-point
 * entries live in a private list that ToStream packs into the store just before the base writes
 * it, and the reading constructor unpacks them after the base has parsed it. MinimumPointsUsed,
 * FormatAccountMoneyAfter and IsNotEnough combine balance, point value and discount cap to decide
 * how many points a purchase needs and whether it can go ahead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	/// <summary>
	/// Podsumowanie ostatniej transakcji
	/// </summary>
	public class AccountInfoNewResponse : BuyAckNewResponse
	{
      public override int ProtocolVersion
      {
         get
         {
            return base.ProtocolVersion;
         }
         // The nested packet must carry the same protocol version as this one when it is written.
         set
         {
            base.ProtocolVersion = value;
            var unl = this.UnlimitedDetails;
            if (unl != null) 
            {
               unl.ProtocolVersion = value;
               // Assigning back is required because UnlimitedDetails returns a freshly
               // deserialized copy, so changing only its version would never reach the stored
               // bytes.
               this.UnlimitedDetails = unl;
            }
         }
      }

      public AccountInfoNewResponse()
      {
         this.Type = CatalogueResponsesTypes.ACCOUNT_INFO_RESPONSE;
      }

      public AccountInfoNewResponse(BinaryReader input) : base(input) 
		{
			// Extra points are restored only here, after base(input) has filled the store; an
			// instance made with the default constructor starts with an empty list.
			var extrasArray = this.GetBinary(CatalogueData.BUY_EXTRA_POINT_INCOME);
			if (extrasArray != null)
			{
				this.DeserializeExtraPoints(extrasArray);
			}
		}

		public decimal MoneyCurrent
		{
			get
			{
				return this.GetDecimal( CatalogueData.BALANCE_CURRENT_VALUE );
			}
			set
			{
				this.PutDecimal( CatalogueData.BALANCE_CURRENT_VALUE, value );
			}
		}

		public decimal MoneyAfter
		{
			get
			{
				return this.GetDecimal( CatalogueData.BALANCE_AFTER_VALUE );
			}
			set
			{
				this.PutDecimal( CatalogueData.BALANCE_AFTER_VALUE, value );
			}
		}

		/// <summary>
		/// Is user in Ralmetra loyality program? "Co lubisz czytac" wasn't shown.
		/// </summary>
		public bool IsInLoyality
		{
			get
			{
				return this.GetBool( CatalogueData.ACCOUNT_LOYAL );
			}
			set
			{
				this.PutBool( CatalogueData.ACCOUNT_LOYAL, value );
			}
		}

		public int PointsCurrent
		{
			get
			{
				return this.GetInt( CatalogueData.ACCOUNT_CURRENT_POINTS );
			}
			set
			{
				this.PutInt( CatalogueData.ACCOUNT_CURRENT_POINTS, value );
			}
		}

		public int PointsToEarn
		{
			get
			{
				return this.GetInt( CatalogueData.BUY_POINTS_TO_EARN );
			}
			set
			{
				this.PutInt( CatalogueData.BUY_POINTS_TO_EARN, value );
			}
		}

		public int PointsMaxUse
		{
			get
			{
				return this.GetInt( CatalogueData.BUY_POINTS_MAX_USE );
			}
			set
			{
				this.PutInt( CatalogueData.BUY_POINTS_MAX_USE, value );
			}
		}

		/// <summary>
		/// Zlotowkowa wartosc pkt, jezeli 0 ukrywamy sekcje dla Ralmetra account
		/// </summary>
		public decimal PointUseValue
		{
			get
			{
				return this.GetDecimal( CatalogueData.BUY_POINTS_USE_VALUE );
			}
			set
			{
				this.PutDecimal( CatalogueData.BUY_POINTS_USE_VALUE, value );
			}
		}

		/// <summary>
		/// moze byc 0 - gdy user jest na lojalce ten segment ukrywamy (bonus za zakup)
		/// </summary>
		public short CurrencyToPointFactor
		{
			get
			{
				return this.GetShort( CatalogueData.BUY_CURRENCY_TO_POINTS_FACTOR );
			}
			set
			{
				this.PutShort( CatalogueData.BUY_CURRENCY_TO_POINTS_FACTOR, value );
			}
		}

		public short MaxDiscountPercent
		{
			get
			{
				return this.GetShort( CatalogueData.MAX_DISCOUNT_PERCENT );
			}
			set
			{
				this.PutShort( CatalogueData.MAX_DISCOUNT_PERCENT, value );
			}
		}

		public bool AgreedToPayFromUnlPaymentMethod
		{
			get
			{
				return this.GetBool( CatalogueData.UNL_PAYMENT_AGREEMENT );
			}
			set
			{
				this.PutBool( CatalogueData.UNL_PAYMENT_AGREEMENT, value );
			}
		}

      /// <summary>
      /// Suggested payment method - if user has package with unlimited for 49/99 he should be offered to pay from it because his default method is uklad. 
      /// </summary>
      public RetailPaymentMethod? AdditionalPaymentMethod
      {
         get
         {
            // -1 means no suggestion; a missing key also yields -1 through the default argument,
            // so both cases read back as null.
            var paymentMethod = this.GetShort((ushort)CatalogueData.BUY_ADDITIONAL_PAYMENT, -1);
            if (paymentMethod == -1)
            {
               return null;
            }
            return (RetailPaymentMethod)paymentMethod;
         }
         set 
         {
            // The HasValue check keeps the nullable-to-short cast from running on null, which
            // would throw; null is stored as -1.
            short paymentMethod = value.HasValue ? (short)value : (short) -1;
            this.PutShort(CatalogueData.BUY_ADDITIONAL_PAYMENT, paymentMethod);
         }
      }

		/// <summary>
		/// Szczegoly pakietu - tylko, gdy posiadacz posiada aktywny pakiet
		/// </summary>
		public AbstractUnlimitedResponse UnlimitedDetails
		{
			get
			{				
				// Each read builds a new packet from the stored bytes through ResponseFactory, so
				// edits to the returned object are kept only once it is assigned back.
				var ser = this.GetBinary( CatalogueData.UNLIMITED_DETAILS );
				if (ser == null)
					return null;

				using (var ms = new MemoryStream(ser))
				using (var br = new BinaryReader(ms))
				{
					return (AbstractUnlimitedResponse) ResponseFactory.ReadResponse(br);
				}
			}
			set
			{					
				if (value == null)
				{
					this.PutBinary( CatalogueData.UNLIMITED_DETAILS, null );
					return;
				}

				using (var ms = new MemoryStream())
				using (var writer = new BinaryWriter( ms ))
				{
					value.ToStream( writer );
					// Flush before ToArray so every byte written by ToStream is in the memory
					// stream.
					writer.Flush();
					this.PutBinary( CatalogueData.UNLIMITED_DETAILS, ms.ToArray() );
				}
			}
		}

		#region extra points from other sources

		/// <summary>
		/// Extra points from other sources; kept outside the store until ToStream serializes them.
		/// </summary>
		private readonly List<ExtraPointsInfo> extras = new List<ExtraPointsInfo>();

		public int ExtraPointsSourceCount
		{
			get { return this.extras.Count; }
		}

		public ExtraPointsInfo[] GetExtraPointsInfo()
		{
			// Returns a copy, so changing the array does not change the list; addExtraPoints is
			// the way to add entries.
			return this.extras.ToArray();
		}

		public void addExtraPoints(ExtraPointIncome type, short points)
		{
			this.extras.Add(new ExtraPointsInfo
			{
				ExtraPoints  = points,
				IncomeSource = type
			});
		}

		public int TotalExtraPoints
		{
			get
			{
				// Plain sum over all entries, e.g. entries of 10 and 5 points give 15; an empty
				// list gives 0.
				int result = 0;
				foreach (var pointsInfo in this.extras)
				{
					result += pointsInfo.ExtraPoints;
				}
				return result;
			}
		}
		#endregion

		/// <summary>
		/// Minimalna liczba pkt, jaka wymusi układ.
		/// </summary>
		public int MinimumPointsUsed
		{
			get
			{
				// No points are forced when the balance after purchase is zero or positive, or
				// when the user is outside the loyalty program.
				if (this.MoneyAfter >= decimal.Zero || !this.IsInLoyality)
					return 0;

				// The shortfall as a positive amount rounded to cents, e.g. MoneyAfter -12.345
				// gives 12.35.
				var rawPayment = Math.Round( decimal.MinusOne * this.MoneyAfter, 2, MidpointRounding.AwayFromZero );
				// PointUseValue must be nonzero here, since decimal division by zero throws. With
				// 12.35 and a point value of 0.10 this gives 123.5, truncated to 123.
				var fullPoints = (int) (rawPayment / this.PointUseValue);
				// Only with a 100 percent discount cap is a partial point rounded up, so 12.35 >
				// 12.30 gives 124; otherwise the result stays 123.
				if (this.MaxDiscountPercent == 100 && rawPayment > fullPoints * this.PointUseValue)
				{
					fullPoints++;
				}
				return fullPoints;
			}
		}

		/// <summary>
		/// Liczy saldo dla określonej liczby punktów
		/// </summary>
		public string FormatAccountMoneyAfter(int used)
		{
			// Math.Round without a mode rounds halves to even. Example: MoneyAfter -12.35, used
			// 100, point value 0.10 gives -2.35.
			var accValue = this.MoneyAfter + Math.Round( used * this.PointUseValue, 2 );
			// BalanceAfter must be set; its separator decides the output, so "-12,35" makes the
			// result use a comma.
			var hasComma = this.BalanceAfter.Contains( "," );
			// decimal.ToString follows the current culture, so either separator may appear and is
			// swapped for the one chosen above.
			var result = accValue.ToString();
			if (hasComma)
			{
				result = result.Replace( '.', ',' );
			}
			else
			{
				result = result.Replace( ',', '.' );
			}
			// For "-2,35" this gives 5 - 1 - 2 = 2. When no separator exists, IndexOf returns -1
			// and the result equals the length, e.g. "5" gives 1.
			int decimalDigits = result.Length - 1 - (hasComma ? result.IndexOf( ',' ) : result.IndexOf( '.' ));
			if (decimalDigits >= result.Length)
			{
				// "5" becomes "5." with zero fraction digits, and the loop below makes it "5.00".
				result += (hasComma ? "," : ".");
				decimalDigits = 0;
			}
			// Pads to two fraction digits only; longer fractions are left as they are.
			while (decimalDigits < 2)
			{
				result += "0";
				decimalDigits++;
			}
			return result;
		}

		public override bool IsNotEnough
		{
         get
         {
            // Zero or positive balance after purchase always counts as enough.
            if (this.MoneyAfter >= 0.00M)
            {
               return false;
            }
            if (this.IsInLoyality && this.PointsCurrent != 0)
            {
               // A loyal user with points can still pay if the forced points fit the cap, e.g. 124
               // needed against a maximum of 100 gives true.
               return this.MinimumPointsUsed > this.PointsMaxUse;
            }
            return true;
         }
		}

		public override void ToStream(BinaryWriter writer)
		{
			// Must run before base.ToStream so the packed list is in the store when it is written.
			this.PutBinary( CatalogueData.BUY_EXTRA_POINT_INCOME, this.SerializeExtraPoints() );
			base.ToStream(writer);
		}

		private byte[] SerializeExtraPoints()
		{
			using (var baos = new MemoryStream())
			using (var writer = new BinaryWriter(baos))
			{
				// Layout is an Int16 count followed by points then source per entry;
				// DeserializeExtraPoints reads the same order as Int16 values.
				writer.Write( (short) this.extras.Count );
				foreach (var extra in this.extras)
				{
					writer.Write( extra.ExtraPoints );
					writer.Write( (short)extra.IncomeSource );
				}
				return baos.ToArray();
			}
		}

		private void DeserializeExtraPoints(byte[] data)
		{
			using (var baos = new MemoryStream(data))
			using (var reader = new BinaryReader(baos))
			{
				// Reads as many entries as the leading count says; a count of zero or less adds
				// nothing.
				var qty = reader.ReadInt16();
				for (int i = 0; i < qty; i++)
				{
					short pts = reader.ReadInt16();
					var source = (ExtraPointIncome) reader.ReadInt16();
					this.extras.Add( new ExtraPointsInfo{ExtraPoints = pts, IncomeSource = source} );
				}
			}
		}
	}
}

/*
 * Detailed description of a periodical, adding subscription fees, a description and issue counters
 * to the detailed item. Subscription fees are kept in a private list packed under PAPER_SBF_DATA
 * by ToStream and unpacked by the reading constructor. Version helpers add the stored counters to
 * the inherited BookVersion, with Int32.MinValue marking that no subscription exists.
 */
using System.Collections.Generic;
using System.IO;
using System;


namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	[Serializable]
	public class DetailedPaperNewResponse : DetailedItemNewResponse
	{
		public DetailedPaperNewResponse()
		{
			this.Type = CatalogueResponsesTypes.DETAILED_PAPER_RESPONSE;
		}

		public DetailedPaperNewResponse(BinaryReader input) : base(input) 
		{
			// The subs field is already set here, since field initializers run before any
			// constructor body.
			var ser = this.GetBinary( CatalogueData.PAPER_SBF_DATA );
			if (ser != null)
			{
				this.DeserializeSbf( ser );
			}
		}

		private void DeserializeSbf(byte[] data)
		{
			using (var bais = new MemoryStream( data ))
			using (var input = new BinaryReader( bais ))
			{
				// Count is an Int16, matching SerializeSbf.
				var subs = input.ReadInt16();
				for (int i = 0; i < subs; i++)
				{
					var feeb = new SubscriptionDataNew( input );
					this.subs.Add( feeb );
				}
			}
		}

		public override void ToStream(BinaryWriter writer)
		{
			this.PutBinary( CatalogueData.PAPER_SBF_DATA, this.SerializeSbf() );
			base.ToStream(writer);
		}

		private byte[] SerializeSbf()
		{
			using (var baos   = new MemoryStream())
			using (var output = new BinaryWriter(baos))
			{
				// Count written as Int16, then each fee's raw bytes with no length prefix.
				output.Write((short)this.subs.Count);
				foreach (var s in this.subs)
				{
					output.Write( s.ToByteArray() );
				}
				return baos.ToArray();
			}
		}

		#region subscriptions
		private readonly List<SubscriptionDataNew> subs = new List<SubscriptionDataNew>();

		public SubscriptionDataNew[] SubscriptionFees
		{
			get
			{
				return this.subs.ToArray();
			}
		}

		public int SubscriptionCount
		{
			get
			{
				return this.subs.Count;
			}
		}
		#endregion

		public string OverallDescription 
		{
			get 
			{
				return this.GetString(CatalogueData.PAPER_DESCRIPTION);
			}	
			set 
			{
				this.PutString(CatalogueData.PAPER_DESCRIPTION, value);
			}
		}

		public int SubscribedIssuesLeft 
		{
			get 
			{ 
				return this.GetInt( CatalogueData.PAPER_SUBS_LEFT ); 
			}
			set 
			{ 
				this.PutInt( CatalogueData.PAPER_SUBS_LEFT, value ); 
			}
		}

		public int TillMostRecentVersion 
		{
			get 
			{ 
				return this.GetInt( CatalogueData.PAPER_TILL_MOST_RECENT ); 
			}
			set 
			{ 
				this.PutInt( CatalogueData.PAPER_TILL_MOST_RECENT, value ); 
			}
		}

		public bool HasSubscription
		{
			get
			{
				// Int32.MinValue marks that no subscription exists; any other value means one
				// exists, even if expired.
				return this.SubscribedIssuesLeft != Int32.MinValue;
			}
		}

		/// <summary>
		/// Sprawdza czy subskrypcja nie jest wygasla.
		/// </summary>
		public bool HasValidSubscription
		{
			get
			{
				// Negative values, including the no-subscription marker, count as expired.
				return this.SubscribedIssuesLeft >= 0;
			}
		}

		/// <summary>
		/// UWAGA: 0 - numery nieznane - trzeba wywolac BuyTillMostRecentVersion()!
		/// </summary>
		public long MostRecentVersion
		{
			get
			{
				// Example: BookVersion 100 and TillMostRecentVersion 5 give 105.
				return this.BookVersion + this.TillMostRecentVersion;
			}
		}

		public long FirstVersionToBuy
		{
			get
			{
				if (this.SubscribedIssuesLeft != Int32.MinValue)
				{
					// The first issue past those already covered, e.g. BookVersion 100 with 3
					// issues left gives 104; without a subscription the result is -1.
					return this.BookVersion + this.SubscribedIssuesLeft + 1;
				}

				return -1;
			}
		}

		public void AddSubscription(SubscriptionDataNew data)
		{
			this.subs.Add(data);
		}

		public void AddSubscriptionRange( List<SubscriptionDataNew> data)
		{
			this.subs.AddRange(data);
		}
	}
}

/*
 * Detailed description of a catalogue item, adding publishing data, ratings, point and discount
 * values, page counts, and own and linked audio to the base item description. Every property reads
 * or writes one key of the inherited store, some with a default or a unit conversion. The
 * protected copy constructor duplicates an instance by writing its store to memory and reading it
 * back.
 */
using System.IO;
using System;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	[Serializable]
	public class DetailedItemNewResponse : ItemDescriptionNew
	{
		public DetailedItemNewResponse()
		{
			this.Type = CatalogueResponsesTypes.DETAILED_ITEM_RESPONSE;
		}

		public DetailedItemNewResponse(BinaryReader input) : base(input) 
		{
		}

		/// <summary>
		/// Copies only the store contents, by serializing the other object and deserializing into
		/// this one.
		/// </summary>
		protected DetailedItemNewResponse(DetailedItemNewResponse other)
		{
			using (var ms = new MemoryStream() )
			using (var writer = new BinaryWriter(ms) )
			{
				other.SerializeDictionary(writer);
				writer.Flush();
				// Rewind needed because writing leaves the position at the end, where the reader
				// would find nothing.
				ms.Seek( 0, SeekOrigin.Begin );
				using (var reader = new BinaryReader(ms))
				{
					this.DeserializeDictionary(reader);
				}
			}
		}

		public DateTime PublishDate
		{
			get
			{
				// Stored as DateTime ticks.
				return new DateTime( this.GetLong( CatalogueData.PUBLISH_DATE ) );
			}
			set
			{
				this.PutLong( CatalogueData.PUBLISH_DATE, value.Ticks );
			}
		}

		public string ContentProvider
		{
			get
			{
				return this.GetString( CatalogueData.COP_NAME );
			}
			set
			{
				this.PutString( CatalogueData.COP_NAME, value );
			}
		}

		public string Publisher
		{
			get
			{
				return this.GetString( CatalogueData.PUBLISHER );
			}
			set
			{
				this.PutString( CatalogueData.PUBLISHER, value );
			}
		}

		public int Rating
		{
			get
			{
				return this.GetInt( CatalogueData.RATING );
			}
			set
			{
				this.PutInt( CatalogueData.RATING, value );
			}
		}

		public int ReviewCount
		{
			get
			{
				return this.GetInt( CatalogueData.REVIEW_COUNT );
			}
			set
			{
				this.PutInt( CatalogueData.REVIEW_COUNT, value );
			}
		}

		public long CategoryId
		{
			get 
			{
				return this.GetLong( CatalogueData.CATEGORY_ID );
			}
			set 
			{
				this.PutLong( CatalogueData.CATEGORY_ID, value );
			}
		}

		public string MinPriceAfterDiscount
		{
			get
			{
				return this.GetString( CatalogueData.MIN_PRICE_STRING );
			}
			set
			{
				this.PutString( CatalogueData.MIN_PRICE_STRING, value );
			}
		}

		public int PointsToEarn
		{
			get 
			{
				return this.GetInt( CatalogueData.POINTS_TO_EARN );
			}
			set 
			{
				this.PutInt( CatalogueData.POINTS_TO_EARN, value );
			}
		}

		public bool IsAlreadyBought
		{
			get 
			{
				return this.GetBool( CatalogueData.IS_ALREADY_BOUGHT );
			}
			set 
			{
				this.PutBool( CatalogueData.IS_ALREADY_BOUGHT, value );
			}
		}

		public bool IsHybrid
		{
			get 
			{
				return this.GetBool( CatalogueData.IS_HYBRID );
			}
			set 
			{
				this.PutBool( CatalogueData.IS_HYBRID, value);
			}
		}

		public int PageCount 
		{
			get 
			{
				return this.GetInt( CatalogueData.PAGE_COUNT );
			}
			set 
			{
				this.PutInt( CatalogueData.PAGE_COUNT, value );
			}
		}

		public bool SampleAvailable 
		{
			get 
			{
				return this.GetBool( CatalogueData.IS_SAMPLE_AVAILABLE );
			}
			set 
			{
				this.PutBool( CatalogueData.IS_SAMPLE_AVAILABLE, value );
			}
		}

		public long SampleVersion 
		{
			get 
			{
				return this.GetLong( CatalogueData.SAMPLE_VERSION );
			}
			set 
			{
				this.PutLong( CatalogueData.SAMPLE_VERSION, value );
			}
		}

		public bool IsPurchasedInUnlimited
		{
			get 
			{
				return this.GetBool( CatalogueData.IS_PURCHASED_IN_UNLIMITED );
			}
			set 
			{
				this.PutBool( CatalogueData.IS_PURCHASED_IN_UNLIMITED, value );
			}
		}

		public int RalmetraPageCount 
		{
			get 
			{
				return this.GetInt( CatalogueData.RALMETRA_PAGE_COUNT );
			}
			set 
			{
				this.PutInt( CatalogueData.RALMETRA_PAGE_COUNT, value );
			}
		}

		public bool IsLibraryUnlimited
		{
			get 
			{
				return this.GetBool( CatalogueData.IS_LIBRARY_UNLIMITED );
			}
			set 
			{
				this.PutBool( CatalogueData.IS_LIBRARY_UNLIMITED, value );
			}
		}

		public string LinkedAudioSampleUrl
		{
			get 
			{
				return this.GetString( CatalogueData.LINKED_AUDIO_SAMPLE );
			}
			set 
			{
				this.PutString( CatalogueData.LINKED_AUDIO_SAMPLE, value );
			}
		}

		public string LinkedAudioLectorName
		{
			get 
			{
				return this.GetString( CatalogueData.LINKED_AUDIO_VOICE );
			}
			set 
			{
				this.PutString( CatalogueData.LINKED_AUDIO_VOICE, value );
			}
		}

		public string LinkedAudioPublisher
		{
			get 
			{
				return this.GetString( CatalogueData.LINKED_AUDIO_PUBLISHER );
			}
			set 
			{
				this.PutString( CatalogueData.LINKED_AUDIO_PUBLISHER, value );
			}
		}

		public string LinkedAudioPrice
		{
			get 
			{
				return this.GetString( CatalogueData.LINKED_AUDIO_PRICE );
			}
			set 
			{
				this.PutString( CatalogueData.LINKED_AUDIO_PRICE, value );
			}
		}

		public string LinkedAudioCoverUrl
		{
			get 
			{
				return this.GetString( CatalogueData.LINKED_AUDIO_COVER_URL );
			}
			set 
			{
				this.PutString( CatalogueData.LINKED_AUDIO_COVER_URL, value );
			}
		}

		public long? LinkedAudioId
		{
			get 
			{
				// -1 stands for no linked audio, so storing an actual id of -1 also reads back as
				// null.
				var val = this.GetLong( CatalogueData.LINKED_AUDIO_ID, -1 );
				return val != -1 ? (long?) val : null;
			}
			set 
			{
				this.PutLong( CatalogueData.LINKED_AUDIO_ID, value != null ? (long)value : -1 );
			}
		}

		public TimeSpan LinkedAudioDuration
		{
			get 
			{
				// Stored in milliseconds; a missing key gives TimeSpan.Zero.
				return TimeSpan.FromMilliseconds(this.GetLong( CatalogueData.LINKED_AUDIO_DURATION, 0 ));
			}
			set 
			{
				// The cast drops fractions of a millisecond, e.g. 1.5 ms is stored as 1.
				this.PutLong( CatalogueData.LINKED_AUDIO_DURATION, (long)value.TotalMilliseconds );
			}
		}

		public string AudioSampleUrl
		{
			get
			{
				return this.GetString( CatalogueData.AUDIO_SAMPLE );
			}
			set
			{
				this.PutString( CatalogueData.AUDIO_SAMPLE, value );
			}
		}
		
		public string AudioLectorName
		{
			get
			{
				return this.GetString( CatalogueData.AUDIO_VOICE );
			}
			set
			{
				this.PutString( CatalogueData.AUDIO_VOICE, value );
			}
		}
		
		public TimeSpan AudioDuration
		{
			get
			{
				return TimeSpan.FromMilliseconds(this.GetLong( CatalogueData.AUDIO_DURATION, 0 ));
			}
			set
			{
				this.PutLong( CatalogueData.AUDIO_DURATION, (long)value.TotalMilliseconds );
			}
		}

		/// <summary>
		/// Zlotowkowa wartosc pkt, jezeli 0 ukrywamy sekcje dla Ralmetra account
		/// </summary>
		public decimal PointDiscountValue
		{
			get
			{
				// Same store key as PointUseValue in AccountInfoNewResponse.
				return this.GetDecimal( CatalogueData.BUY_POINTS_USE_VALUE );
			}
			set
			{
				this.PutDecimal( CatalogueData.BUY_POINTS_USE_VALUE, value );
			}
		}

		public int MaxDiscountPercent
		{
			get
			{
				return this.GetInt( CatalogueData.MAX_DISCOUNT_PERCENT );
			}
			set
			{
				this.PutInt( CatalogueData.MAX_DISCOUNT_PERCENT, value );
			}
		}

		public int MaxLinkedAudioDiscountPercent
		{
			get
			{
				// Discount cap for the linked audio, kept apart from MaxDiscountPercent.
				return this.GetInt( CatalogueData.LINKED_AUDIO_MAX_DISCOUNT_PERCENT );
			}
			set
			{
				this.PutInt( CatalogueData.LINKED_AUDIO_MAX_DISCOUNT_PERCENT, value );
			}
		}
	}
}

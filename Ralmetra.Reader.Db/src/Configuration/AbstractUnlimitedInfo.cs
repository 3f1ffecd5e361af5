using System;
using System.Text;
using System.Security.Cryptography;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Reader.Db.Configuration
{
	/// <summary>
	/// Represents information about device unlimited permission state.
	/// </summary>
	public abstract class AbstractUnlimitedInfo
	{
		/// <summary>
		/// Local time in UTC when information was retrieved.
		/// Updated by DB.
		/// </summary>
		public virtual DateTime LocalTimestampUtc { get; internal set; }

		/// <summary>
		/// Server time in seconds when information was retrieved.
		/// </summary>
		public virtual DateTime ServerTimestampUtc { get; set; }

		/// <summary>
		/// Seconds left until the info expires.
		/// </summary>
		public virtual long SecondsTillExpiration {
			get { return seconds; }
			set { seconds = value; }
		}
		private long seconds = 0;

		/// <summary>
		/// Current state of unlimited ownership for given device.
		/// </summary>
		public virtual UnlimitedState State { get; set; }

		/// <summary>
		/// Error code for response.
		/// </summary>
		public virtual UnlimitedError ErrorCode { get; set; }

		/// <summary>
		/// Error message returned by the server.
		/// </summary>
		public virtual string ServerErrorMessage { get; set; }

		/// <summary>
		/// What packet triggered this version.
		/// </summary>
		public virtual string PacketName { get; set; }

		/// <summary>
		/// Transfer method of the last catalogue retrieval.
		/// </summary>
		public virtual string TransferMethod { get; set; }

		/// <summary>
		/// Maximum number of smartphones / teblets for this account.
		/// </summary>
		public virtual int MaxSmartphoneCount { get; set; }

		/// <summary>
		/// Maximum number of microtabs for this account.
		/// </summary>
		public virtual int MaxTabletCount { get; set; }

		/// <summary>
		/// Maximum number of devices for this account.
		/// </summary>
		public virtual int MaxEinkCount { get; set; }

		/// <summary>
		/// Number of recycles left for this subscription.
		/// </summary>
		public virtual int RecyclesLeft { get; set; }

		/// <summary>
		/// Gets/sets the number of remaining words in Unlimited.
		/// </summary>
		public virtual int? WordsLeft { get; set; }

		/// <summary>
		/// Gets/sets the word limit of last module purchase.
		/// </summary>
		public virtual int? PurchaseWordLimit { get; set; }

		/// <summary>
		/// Gets/sets the value indicating how many additional books user can purchase in this subscription
		/// </summary>
		public virtual int AdditionalPurchaseCount { get; set; }

		/// <summary>
		/// Gets the value to be sent in the next packet, or NULL if no sequence number was yet generated.
		/// </summary>
		public virtual long? SequenceNumber { get; set; }

		/// <summary>
		/// Gets extra string price
		/// </summary>
		public virtual string WordsRefillPriceFormatted { get; set; }

		/// <summary>
		/// Gets/sets maximum number of devices for this account.
		/// </summary>
		public virtual int MaxDeviceCount { get; set; }

		/// <summary>
		/// Gets/sets whether automatic purchase is permited.
		/// </summary>
		public virtual bool WordAutoPurchase { get; set; }

        /// <summary>
        /// Determines whether user can access audio in subscription
        /// </summary>
		public virtual bool CanAccessAudio { get; set; }

        /// <summary>
        /// Gets/sets value whether user can access only one audiobook in subscription.
        /// </summary>
        public virtual bool CanAccessSingleAudiobook { get; set; }

        /// <summary>
        /// Is a library subscription
        /// </summary>
        public virtual bool IsLibrary { get; set; }

		/// <summary>
		/// Gets/sets the ID column.
		/// </summary>
		protected internal virtual long Id { get; protected set; }

		/// <summary>
		/// Gets/sets the hash value.
		/// </summary>
		protected internal virtual string Hash { get; protected set; }

		#region Hash

		/// <summary>
		/// Checks whether the data was not modified.
		/// </summary>
		public bool IsValid()
		{
			// Check the newest version
			for( int ver = CurrentHashVersion; ver >= 0; ver-- ) {
				// Checks from the current hash version down to 0, so rows hashed before
				// WordAutoPurchase was included still validate. CalculateHash never returns null,
				// so a null Hash always fails, and a missing key throws rather than returning
				// false.
				if( Hash == CalculateHash( true, ver ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Calculates a hash over values to check if the Info values were not changed by user.
		/// </summary>
		protected string CalculateHash( bool valid,int version = CurrentHashVersion )
		{
			string inputStr = GetStringForHash(valid, version);

			// The new instance starts with a random key, which is replaced two lines below before
			// any data is hashed.
			HMACSHA256 encBuilder = new HMACSHA256();
            // Once fetched, the key is cached in the field, so GetKey runs at most once per
            // instance.
            if (this.key == null) this.key = this.GetKey();
            // The base GetKey returns null, so a subclass must pass a key to the constructor or
            // override GetKey.
            if (this.key == null) throw new InvalidOperationException("null key");

			encBuilder.Key = this.key;

			byte[] data = Encoding.UTF8.GetBytes( inputStr );
			return Convert.ToBase64String( encBuilder.TransformFinalBlock( data, 0, data.Length ) );
		}

		/// <summary>
		/// Creates the string to be hashed.
		/// </summary>
		protected virtual string GetStringForHash( bool valid, int version = CurrentHashVersion )
		{
			// 32 is only the initial capacity; the builder grows as needed.
			StringBuilder hashBuilder = new StringBuilder( 32 );
			// The flag swaps the order of the two timestamps, so a hash built with valid = false
			// never passes IsValid, which always uses true.
			if( valid )
			{
				hashBuilder.Append( LocalTimestampUtc.Ticks.ToString() );
				hashBuilder.Append( ServerTimestampUtc.Ticks.ToString() );
			}
			else
			{
				hashBuilder.Append( ServerTimestampUtc.Ticks.ToString() );
				hashBuilder.Append( LocalTimestampUtc.Ticks.ToString() );
			}

			// Only the fields appended here are covered. Changing MaxDeviceCount, RecyclesLeft or
			// any other field leaves IsValid unaffected.
			hashBuilder.Append( SecondsTillExpiration.ToString() );
			hashBuilder.Append( State.ToString() );
			hashBuilder.Append( ErrorCode.ToString() );

			// A null value adds nothing at all, not even a placeholder.
			if( WordsLeft != null )
				hashBuilder.Append( WordsLeft.Value.ToString() );
			if( SequenceNumber != null )
				hashBuilder.Append( SequenceNumber.Value.ToString() );

			// Version 1 appends "True" or "False"; version 0 omits the flag, which is what lets
			// older hashes validate.
			if (version >= 1)
				hashBuilder.Append(WordAutoPurchase.ToString());
			
			return hashBuilder.ToString();
		}

		/// <summary>
		/// Gets the HMAC key.
		/// </summary>
		/// <returns>null or the data.</returns>
		protected virtual byte[] GetKey()
		{
			// The base class supplies no key; see the null checks in CalculateHash.
			return null;
		}

		/// <summary>
		/// The current hash version.
		/// </summary>
		private const int CurrentHashVersion = 1;

		#endregion

		/// <summary>
		/// Returns the local expiration time.
		/// </summary>
		public DateTime LocalTimestamp
		{
			get
			{
				// SpecifyKind only relabels the kind; the clock value is not converted.
				return DateTime.SpecifyKind( LocalTimestampUtc, DateTimeKind.Local );
			}
		}

		/// <summary>
		///  Returns the local expiration time.
		/// </summary>
		public DateTime LocalExpirationTime
		{
			get
			{
				// For example, 3600 seconds left gives a time one hour after LocalTimestampUtc.
				// The kind is relabeled, not converted.
				return DateTime.SpecifyKind( LocalTimestampUtc.Add( TimeSpan.FromSeconds( SecondsTillExpiration ) ), DateTimeKind.Utc );
			}
		}

		/// <summary>
		///  Returns the server expiration time.
		/// </summary>
		public DateTime ServerExpirationTimeUtc
		{
			get
			{
				// Same arithmetic as above, but from the server timestamp; again only the kind
				// label is set.
				return DateTime.SpecifyKind( ServerTimestampUtc.Add( TimeSpan.FromSeconds( SecondsTillExpiration ) ), DateTimeKind.Local );
			}
		}

		/// <summary>
		/// Contructor specifyign Hmac key.
		/// </summary>
		/// <param name="hmacKey"></param>
		protected AbstractUnlimitedInfo(byte[] hmacKey)
		{
			// A key given here takes priority, and GetKey is consulted only when this is null.
			this.key = hmacKey;
		}
		
		/// <summary>
		/// Standard constructor
		/// </summary>
		protected AbstractUnlimitedInfo()
		{			
		}

        /// <summary>
        /// Key
        /// </summary>
        private byte[] key;
	}
}

/*
 * Base class for Unlimited replies that stores its fields in the keyed dictionary inherited from
 * AbstractDictionaryPacket, keyed by UnlimitedData values cast to ushort. The typed helpers at the
 * end do that cast and supply 0 or false for missing numeric and boolean keys. Several optional
 * counts and ids use a stored -1 to stand for null. Dates are kept as UTC ticks. Setting
 * StateExpiresUtc also writes a derived seconds-until-expiry field, which has no public setter of
 * its own.
 */
using Ralmetra.Core.Comm.Data;
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited
{
    ///<summary>
    /// An abstract response for all commands for Unlimited
    ///</summary>
    public abstract class AbstractUnlimitedResponse : AbstractDictionaryPacket
    {
        protected AbstractUnlimitedResponse()
        {
            
        }

        protected AbstractUnlimitedResponse(int ver)
            : base(ver)
        {
        }

        protected AbstractUnlimitedResponse(BinaryReader input)
            : base(input)
        {
        }

        ///<summary>
        /// The state of the account
        ///</summary>
        public UnlimitedState State
        {
            // A missing state key reads as 0 cast to UnlimitedState.
            get { return (UnlimitedState)GetShort(UnlimitedData.STATE); }
            set { PutShort(UnlimitedData.STATE, (short)value); }
        }

        ///<summary>
        /// Informs about an error
        ///</summary>
        public UnlimitedError ErrorCode
        {
            // This uses the same default as the one-argument GetShort, so a missing error reads as
            // 0 cast to UnlimitedError.
            get { return (UnlimitedError)GetShort(UnlimitedData.ERROR_ID, 0); }
            set { PutShort(UnlimitedData.ERROR_ID, (short)value); }
        }

        ///<summary>
        /// The expiry date of the service
        ///</summary>
        public DateTime StateExpiresUtc
        {
            // A missing key gives 0 ticks, which is DateTime.MinValue marked as UTC.
            get { return new DateTime(GetLong(UnlimitedData.STATE_EXPIRATION_DATE), DateTimeKind.Utc); }
            // Converting to UTC first means local and UTC inputs store the same instant. The same
            // call recomputes SecondsTillStateExpires against the current clock: an expiry one
            // hour ahead stores 3600, and one already past stores a negative number.
            set { var asUtc = value.ToUniversalTime();
                    PutLong(UnlimitedData.STATE_EXPIRATION_DATE, asUtc.Ticks);
                    // The cast truncates toward zero, so 90.7 seconds stores 90. The value is
                    // fixed at the moment of setting and does not count down afterwards.
                    SecondsTillStateExpires = (long)(asUtc.Subtract(DateTime.UtcNow)).TotalSeconds;
            }
        }

        ///<summary>
        /// Is in last agreement time
        ///</summary>
        public bool IsInLastAgreementPeriod
        {
            get { return GetBool(UnlimitedData.IS_IN_LAST_AGREEMENT_PERIOD); }
            set { PutBool(UnlimitedData.IS_IN_LAST_AGREEMENT_PERIOD, value); }
        }

        ///<summary>
        /// Amount of seconds left till the product subscription expires
        ///</summary>
        public long SecondsTillStateExpires
        {
            // Only StateExpiresUtc writes this field; reading it does not recompute anything
            // against the current clock.
            get { return GetLong(UnlimitedData.TILL_STATE_EXPIRATION_SECONDS); }
            private set { PutLong(UnlimitedData.TILL_STATE_EXPIRATION_SECONDS, value); }
        }

        ///<summary>
        /// A message to the user
        ///</summary>
        public string ServerMessage
        {
            get { return GetString(UnlimitedData.SERVER_MESSAGE); }
            set { PutString(UnlimitedData.SERVER_MESSAGE, value); }
        }

        public DateTime ServerTimestampUtc
        {
            // This uses the same tick encoding as StateExpiresUtc but has no derived seconds
            // field.
            get { return new DateTime(GetLong(UnlimitedData.SERVER_TIMESTAMP), DateTimeKind.Utc); }
            set { PutLong(UnlimitedData.SERVER_TIMESTAMP, value.ToUniversalTime().Ticks); }
        }

        ///<summary>
        /// A packet name, that has to be used to export books, if Export method is DRM packet.
        /// Otherwise it is null
        ///</summary>
        public string UnlimitedPacketName
        {
            get { return GetString(UnlimitedData.PACKET_NAME); }
            set { PutString(UnlimitedData.PACKET_NAME, value); }
        }

        ///<summary>
        /// Preferred book transfer method
        ///</summary>
        public string UnlimitedTransferMethod
        {
            get { return GetString(UnlimitedData.TRANSFER_METHOD); }
            set { PutString(UnlimitedData.TRANSFER_METHOD, value); }
        }

        ///<summary>
        /// Amount of times a current set of books can be downloaded
        ///</summary>
        public int UnlimitedRecyclesLeft
        {
            // A missing key reads as 0, here and in the device limit properties below.
            get { return GetInt(UnlimitedData.RECYCLES_LEFT); }
            set { PutInt(UnlimitedData.RECYCLES_LEFT, value); }
        }

        ///<summary>
        /// The maximal amount of tablets a user can register
        ///</summary>
        public int MaxAllowedTablets
        {
            get { return GetInt(UnlimitedData.MAX_TABLET_COUNT); }
            set { PutInt(UnlimitedData.MAX_TABLET_COUNT, value); }
        }

        ///<summary>
        /// The maximal amount of smartphones a used can register
        ///</summary>
        public int MaxAllowedSmartphones
        {
            get { return GetInt(UnlimitedData.MAX_SMARTPHONE_COUNT); }
            set { PutInt(UnlimitedData.MAX_SMARTPHONE_COUNT, value); }
        }

        ///<summary>
        /// The maximal amount of E-Inks a user can register
        ///</summary>
        public int MaxAllowedEinks
        {
            get { return GetInt(UnlimitedData.MAX_EINK_COUNT); }
            set { PutInt(UnlimitedData.MAX_EINK_COUNT, value); }
        }

        ///<summary>
        /// The maximal amount of Windows 8s a user can register
        ///</summary>
        public int MaxAllowedWin8
        {
            get { return GetInt(UnlimitedData.MAX_WIN8_COUNT); }
            set { PutInt(UnlimitedData.MAX_WIN8_COUNT, value); }
        }

        ///<summary>
        /// The maximal amount of kindles a user can register
        ///</summary>
        public int MaxAllowedKindle
        {
            get { return GetInt(UnlimitedData.MAX_KINDLE_COUNT); }
            set { PutInt(UnlimitedData.MAX_KINDLE_COUNT, value); }
        }

        ///<summary>
        /// Number of books which user can download per cycle
        ///  * Optional, valid only when subscription model is capped per period
        ///</summary>
        public int? MaxAllowedDownloads
        {
            get
            {
                // A stored -1 means no value: a missing key or a stored -1 reads back as null, and
                // assigning null writes -1. An actual count of -1 therefore also reads back as
                // null.
                var stored = GetInt((ushort)UnlimitedData.MAX_DOWNLOAD_COUNT, -1);
                return stored == -1 ? null : (int?)stored;
            }
            set
            {
                this.PutInt((ushort)UnlimitedData.MAX_DOWNLOAD_COUNT, value ?? -1);
            }
        }

        ///<summary>
        /// How many downloads left
        /// * Optional, valid only when subscription model is capped per period
        ///</summary>
        public int? DownloadsLeft
        {
            get
            {
                // This uses the same -1-for-null rule as MaxAllowedDownloads.
                var stored = GetInt((ushort)UnlimitedData.DOWNLOADS_LEFT, -1);
                return stored == -1 ? null : (int?)stored;
            }
            set
            {
                this.PutInt((ushort)UnlimitedData.DOWNLOADS_LEFT, value ?? -1);
            }
        }

        public string RalmetraUserName
        {
            get { return GetString(UnlimitedData.RALMETRA_USER_NAME); }
            set { PutString(UnlimitedData.RALMETRA_USER_NAME, value); }
        }

        public string Brand
        {
            get { return GetString(UnlimitedData.BRAND); }
            set { PutString(UnlimitedData.BRAND, value); }
        }

        public long? BrandCollection
        {
            get
            {
                // This uses the -1-for-null rule, stored as a long; for example, assigning null
                // stores -1, and reading it gives null again.
                var val = GetLong((ushort)UnlimitedData.BRAND_COLLECTION_ID, -1);
                return val == -1 ? null : (long?)val;
            }
            set
            {
                long val = (value == null) ? -1 : (long)value;
                this.PutLong(UnlimitedData.BRAND_COLLECTION_ID, val);
            }
        }

        public Domain AccountDomain
        {
            // Stored as a single byte; a missing key reads as 0 cast to Domain.
            get { return (Domain)GetByte(UnlimitedData.MAIN_DOMAIN); }
            set { PutByte(UnlimitedData.MAIN_DOMAIN, (byte) value); }
        }

        /// <summary>
        /// This is a plain auto-property, not kept in the keyed dictionary that the other members
        /// use.
        /// </summary>
        [Obsolete("Please check 'NeedToFetchBooksToDelete' flag and call 'ICoreConnection.GetBooksToDeleteInfo()' to get books ids to delete. For more information please check 'https://tracker.example/projects/reader/wiki/Usuwanie_ksi%C4%85%C5%BCki_z_p%C3%B3%C5%82ki_usera_po_wyga%C5%9Bni%C4%99ciu_licencji'")]
        public long[] RevokedBooks { get; set; }

        public bool NeedToFetchBooksToDelete
        {
            get { return GetBool(UnlimitedData.NEED_TO_FETCH_BOOKS_TO_DELETE); }
            set { PutBool(UnlimitedData.NEED_TO_FETCH_BOOKS_TO_DELETE, value); }
        }

        public bool IsActivating
        {
            get { return GetBool(UnlimitedData.IS_ACTIVATING); }
            set { PutBool(UnlimitedData.IS_ACTIVATING, value); }
        }

        public int? WordsLeft
        {
            get
            {
                // This uses the same -1-for-null rule as the download counts, and
                // WordsPurchaseLimit below follows the same rule under its own key.
                var stored = GetInt((ushort)UnlimitedData.WORDS_LEFT, -1);
                return stored == -1 ? null : (int?)stored;
            }
            set
            {
                this.PutInt((ushort)UnlimitedData.WORDS_LEFT, value ?? -1);
            }
        }

        public int? WordsPurchaseLimit
        {
            get
            {
                var stored = GetInt((ushort)UnlimitedData.WORDS_REFILL_LIMIT, -1);
                return stored == -1 ? null : (int?)stored;
            }
            set
            {
                this.PutInt((ushort)UnlimitedData.WORDS_REFILL_LIMIT, value ?? -1);
            }
        }

        public int WordsRefillInCurrentCycle
        {
            get { return GetInt(UnlimitedData.WORDS_REFILL_COUNT); }
            set { PutInt(UnlimitedData.WORDS_REFILL_COUNT, value); }
        }

        public long SequenceNumber
        {
            get { return GetLong(UnlimitedData.SEQUENCE_NUMBER); }
            set { PutLong(UnlimitedData.SEQUENCE_NUMBER, value); }
        }

        public string WordsRefillPriceFormatted
        {
            get { return GetString(UnlimitedData.WORDS_REFILL_PRICE); }
            set { PutString(UnlimitedData.WORDS_REFILL_PRICE, value); }
        }

        public bool CanAutoPurchaseWords
        {
            get { return GetBool(UnlimitedData.CAN_AUTO_PURCHASE_WORDS); }
            set { PutBool(UnlimitedData.CAN_AUTO_PURCHASE_WORDS, value); }
        }

        ///<summary>
        /// The maximal amount of devices a user can register
        ///</summary>
        public int MaxDeviceCount
        {
            // Stored under its own key, separate from the per-kind limits above; nothing here
            // derives one from the others.
            get { return GetInt(UnlimitedData.TOTAL_DEVICE_COUNT); }
            set { PutInt(UnlimitedData.TOTAL_DEVICE_COUNT, value); }
        }

        public bool HasAudio
        {
            // A missing key reads as false, as for every boolean property in this class.
            get { return GetBool(UnlimitedData.INCLUDES_AUDIO); }
            set { PutBool(UnlimitedData.INCLUDES_AUDIO, value); }
        }

        public bool HasSingleAudio
        {
            get { return GetBool(UnlimitedData.INCLUDES_SINGLE_AUDIO); }
            set { PutBool(UnlimitedData.INCLUDES_SINGLE_AUDIO, value); }
        }

        public Domain[] ExternalAccounts
        {
            get
            {
                // Each stored byte becomes one Domain, in order. A missing item gives an empty
                // array, not null.
                byte[] bytes = GetBinary(UnlimitedData.EXTERNAL_ACCOUNTS);
                if (bytes == null)
                    return new Domain[0];

                Domain[] result = new Domain[bytes.Length];
                for (int i = 0; i < result.Length; ++i)
                    result[i] = (Domain) bytes[i];
                return result;
            }

            set
            {
                // Null is passed straight to PutBinary rather than converted to an empty array.
                if (value == null)
                {
                    PutBinary(UnlimitedData.EXTERNAL_ACCOUNTS, null);
                    return;
                }

                // Each Domain is narrowed to one byte in the same order, so three domains give a
                // three-byte item.
                byte[] bytes = new byte[value.Length];
                for (int i = 0; i < value.Length; ++i)
                    bytes[i] = (byte) value[i];

                PutBinary(UnlimitedData.EXTERNAL_ACCOUNTS, bytes);
            }
        }

        public bool IsLibrary
        {
            get { return GetBool(UnlimitedData.IS_LIBRARY); }
            set { PutBool(UnlimitedData.IS_LIBRARY, value); }
        }

        /// <summary>
        /// The helpers from here down only cast the UnlimitedData key to ushort and forward to the
        /// base dictionary methods, supplying 0 or false where a default is needed.
        /// </summary>
        protected bool HasItem(UnlimitedData id)
        {
            return HasItem((ushort)id);
        }

        protected void PutByte(UnlimitedData id, byte val)
        {
            PutByte((ushort) id, val);
        }

        protected byte GetByte(UnlimitedData id)
        {
            return GetByte((ushort)id, 0);
        }

        protected void PutShort(UnlimitedData id, short val)
        {
            PutShort((ushort)id, val);
        }

        protected short GetShort(UnlimitedData id)
        {
            return GetShort((ushort)id, 0);
        }

        /// <summary>
        /// This overload lets the caller choose the value returned when the key is missing.
        /// </summary>
        protected short GetShort(UnlimitedData id, short val)
        {
            return GetShort((ushort)id, val);
        }

        protected void PutBool(UnlimitedData id, bool val)
        {
            PutBool((ushort)id, val);
        }

        protected bool GetBool(UnlimitedData id)
        {
            return GetBool((ushort)id, false);
        }

        protected void PutInt(UnlimitedData id, int val)
        {
            PutInt((ushort)id, val);
        }

        protected int GetInt(UnlimitedData id)
        {
            return GetInt((ushort)id, 0);
        }

        protected void PutLong(UnlimitedData id, long val)
        {
            PutLong((ushort)id, val);
        }

        protected long GetLong(UnlimitedData id)
        {
            return GetLong((ushort)id, 0);
        }

        public void PutString(UnlimitedData key, String val)
        {
            PutString((ushort)key, val);
        }

        /// <summary>
        /// PutString and GetString are public, unlike the other helpers here, so code outside the
        /// class hierarchy can read or write string fields by UnlimitedData key.
        /// </summary>
        public String GetString(UnlimitedData key)
        {
            return GetString((ushort)key);
        }

        protected void PutFloat(UnlimitedData id, float val)
        {
            PutFloat((ushort)id, val);
        }

        protected float GetFloat(UnlimitedData id)
        {
            return GetFloat((ushort)id, 0);
        }

        protected void PutDouble(UnlimitedData id, double val)
        {
            PutDouble((ushort)id, val);
        }

        protected double GetDouble(UnlimitedData id)
        {
            return GetDouble((ushort)id, 0);
        }

        /// <summary>
        /// Binary data goes to PutItem and GetItem unchanged, with no conversion.
        /// </summary>
        protected void PutBinary(UnlimitedData id, byte[] data)
        {
            PutItem((ushort) id, data);
        }

        protected byte[] GetBinary(UnlimitedData id)
        {
            return GetItem((ushort)id);
        }
    }
}

/*
 * Reads and writes sync records in one binary layout: a type byte, a 16-bit id length, the id
 * bytes, a 64-bit modification timestamp, the subclass payload, and, when the dictionary flag is
 * set, a trailing key-value map. The static read method consumes the type byte and picks a
 * subclass. That subclass's reader constructor then parses the rest through this base constructor
 * and its own readSubclassData. toStream writes the same fields in the same order, so the reader
 * and writer must change together. Subclasses supply the id encoding, the payload and their byte
 * counts, and may keep extra strings in the shared map.
 */
using System.IO;
using System.Text;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
	public abstract class AbstractSyncItem : AbstractStringSerializer
	{
		private readonly bool supportDictionaryInSyncItems;

	    /// <summary>
	    /// An unknown type byte throws. BOOK_RATING and BOOK_LAST_POS share one class and pass the
	    /// type along. Only QUOTE and BOOKMARK receive the dictionary flag.
	    /// </summary>
	    public static AbstractSyncItem read(BinaryReader reader, bool supportDictionaryInSyncItems)
		{
			CustomSyncType type = (CustomSyncType) reader.ReadByte();
			switch (type)
			{
				case CustomSyncType.BOOK_RATING:
					return new SimpleBookSync(reader, type);
				case CustomSyncType.BOOK_META:
					return new BookSync(reader);
				case CustomSyncType.BOOK_LAST_POS:
                    return new SimpleBookSync(reader, type);
				case CustomSyncType.BOOK_TIME_STATS:
					return new BookTimeStats(reader);
				case CustomSyncType.QUOTE:
					return new QuoteSyncItem(reader, supportDictionaryInSyncItems);
			    case CustomSyncType.SHELF:
			        return new ShelfSyncItem(reader);
				case CustomSyncType.BOOKMARK:
					return new BookmarkSyncItem(reader, supportDictionaryInSyncItems);
				case CustomSyncType.NOTE:
					return new NoteSyncItem(reader);
				case CustomSyncType.BOOK_META_RESPONSE:
					return new BookSyncResp(reader);
				case CustomSyncType.SHELF_EXPORT_RESPONSE:
					return new ShelfExportResp(reader);
				default:
					throw new System.Exception("Unsupported sync item type: " + type);
			}
		}

		public CustomSyncType Type { get; protected set; }

	    public long ModificationTimestamp { get; set; }

	    /// <summary>
	    /// Sums 1 type byte, 2 id-length bytes, the id, 8 timestamp bytes and DataLength. The
	    /// dictionary size is not added here, so a subclass that writes the map counts it inside
	    /// its DataLength.
	    /// </summary>
	    public int Length
	    {
	        get { return sizeof (byte) + //type
	                     sizeof (short) + //id length
	                     DataLength + IdLength + sizeof (long); } //timestamp
	    }

	    protected abstract void interpretId(byte[] id);

		protected abstract byte[] getId();

		protected abstract void readSubclassData(BinaryReader reader);

		protected abstract void writeSubclassData(BinaryWriter writer);

        protected abstract int DataLength { get; }

        protected abstract short IdLength { get; }

		/// <summary>
		/// Builds a new SyncItemId on each access from the current id bytes, IdLength and
		/// timestamp. Passing it to the SyncItemId constructor below restores both the timestamp
		/// and the id.
		/// </summary>
		public SyncItemId SynchronizationId
		{
			get
			{
				return new SyncItemId
					   {
						   Id = getId(),
						   IdLength = IdLength,
						   TimeStamp = ModificationTimestamp
					   };
			}
		}

	    /// <summary>
	    /// Extra values keyed by ushort id; they are serialized only when the dictionary flag is
	    /// set.
	    /// </summary>
	    private SerializableMap map = new SerializableMap ();

		public AbstractSyncItem(bool supportDictionaryInSyncItems = false)
	    {
	        this.supportDictionaryInSyncItems = supportDictionaryInSyncItems;
	    }
		/// <summary>
		/// Copies the timestamp and hands the raw id bytes to the subclass's interpretId.
		/// </summary>
		public AbstractSyncItem(SyncItemId id, bool supportDictionaryInSyncItems = false)
            : this(supportDictionaryInSyncItems)
		{
			ModificationTimestamp = id.TimeStamp;
			interpretId(id.Id);
		}

        /// <summary>
        /// Expects the stream to sit just after the type byte, which read has already consumed. The
        /// this(...) call runs first, so the dictionary flag is in place before the map is read
        /// below.
        /// </summary>
        protected AbstractSyncItem(BinaryReader reader, bool supportDictionaryInSyncItems = false)
            : this(supportDictionaryInSyncItems)
		{
			short idLen = reader.ReadInt16();
			byte[] id = reader.ReadBytes(idLen);
			interpretId(id);
			ModificationTimestamp = reader.ReadInt64();
			// This virtual call runs before the derived constructor body, so Type is still unset
			// here. Derived field initializers have already run by this point.
			readSubclassData(reader);
		    if (supportDictionaryInSyncItems)
		    {
                map.DeserializeDictionary(reader);
            }
		}

	    protected int DictionaryDataLength
	    {
	        get
	        {
	            // Returns zero when the map is not serialized, so subclasses can add this value to
	            // DataLength unconditionally.
	            if(!supportDictionaryInSyncItems)return 0;
	            return map.ByteLength;
	        }
	    }

		/// <summary>
		/// Mirrors the reader constructor field for field. The id length comes from getId()'s
		/// array, not from IdLength.
		/// </summary>
		public void toStream(BinaryWriter writer)
		{
			byte[] id = getId();
			writer.Write((byte) Type);
			writer.Write((short) id.Length);
			writer.Write(id);
			writer.Write(ModificationTimestamp);
			writeSubclassData(writer);

		    if(supportDictionaryInSyncItems)
		        map.ToStream(writer);

			writer.Flush();
		}

	    protected void PutString(ushort id, string val)
	    {
	        // Null and empty strings are both stored as a null item.
	        map.PutItem(id, !string.IsNullOrEmpty(val) ? Encoding.UTF8.GetBytes(val) : null);
	    }

	    protected string GetString(ushort id)
	    {
	        return map.GetString(id);
	    }

	    public override string ToString()
	    {
	        return string.Format("type={0}", Type.ToString());
	    }
	}
}

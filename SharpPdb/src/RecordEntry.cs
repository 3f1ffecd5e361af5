using System;
using System.IO;

namespace SharpPdb
{
    /// <summary>
    /// Represents one individual record in the record list.
    /// </summary>
    public class RecordEntry
    {
        /// <summary>
        /// Stream the record was read from, kept so RawData can seek back and load it later.
        /// </summary>
        readonly Stream underlying;
        /// <summary>
        /// File offset as read, used for lazy loading even after Offset has been changed.
        /// </summary>
        uint originalOffset;

        /// <summary>
        /// Gets or sets the record's unique ID.
        /// </summary>
        /// <value>The unique ID.</value>
        public byte[] UniqueId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public byte Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [System.CLSCompliant(false)]
        public uint Offset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loaded. If it
        /// is, RawData contains the raw record payload data. Else, reading
        /// RawData performs a lazy load operation.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoaded
        {
            get;
            set;
        }

        byte[] rawData;

        /// <summary>
        /// Gets or sets the raw data of this record.
        /// </summary>
        /// <value>The raw data.</value>
        /// <exception cref="InvalidOperationException">The block size is unknown</exception>
        public byte[] RawData
        {
            get
            {
                // On first access the data is read from the stream using the stored block size.
                if (false == IsLoaded)
                {
                    if (false == this.BlockSize.HasValue)
                        throw new InvalidOperationException("block size is not known");

                    if (this.underlying == null)
                        throw new InvalidOperationException("underlying stream not set");

                    // This moves the shared stream's position, and the reader is left undisposed
                    // so the stream stays open.
                    var reader = new BinaryReader(underlying);
                    this.DeserializeData(reader, BlockSize.Value);
                }
                return rawData;
            }
            set
            {
                // Assigning null marks the entry unloaded and clears BlockSize, so the next read
                // throws instead of loading.
                IsLoaded = (value != null);
                BlockSize = value?.Length;
                rawData = value;
            }
        }

        internal int? BlockSize
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordEntry"/> class.
        /// </summary>
        public RecordEntry()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordEntry"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal RecordEntry(BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("underlying");

            this.underlying = reader.BaseStream;
            Unserialize(reader);
        }

        void Unserialize(BinaryReader br)
        {
            // Entry layout is a big-endian uint offset, one attribute byte and a three-byte unique
            // id, eight bytes in all.
            Offset = this.originalOffset = HelperUtilities.ReadUInt32(br);
            Attributes = br.ReadByte();
            UniqueId = br.ReadBytes(3);
        }

        /// <summary>
        /// Serializes the record entry to the specified writer.
        /// </summary>
        /// <param name="bw">The writer to write to.</param>
        internal void Serialize(BinaryWriter bw)
        {
            bw.Write(HelperUtilities.GetBytes(Offset));
            bw.Write(Attributes);
            bw.Write(UniqueId);
        }

        internal void DeserializeData(BinaryReader br, int blockSize)
        {
            this.BlockSize = blockSize;
            // A zero size skips the seek, so the entry gets an empty array without touching the
            // stream.
            if (blockSize == 0)
                rawData = new byte[0];
            else
            {
                // Seeks to the offset read from the file, not to the current Offset.
                br.BaseStream.Position = originalOffset;

                rawData = br.ReadBytes(blockSize);
            }

            IsLoaded = true;
        }

        internal void SerializeData(BinaryWriter bw)
        {
            // Data goes to the absolute Offset, so offsets must not overlap the header or the
            // entry list.
            bw.BaseStream.Position = Offset;
            // Reading RawData here may trigger a lazy load from the source stream.
            bw.Write(RawData);
        }
    }
}

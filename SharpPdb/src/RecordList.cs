using System;

namespace SharpPdb
{
    /// <summary>
    /// Entry list: next-list id, record count and entries, plus the record data they point to.
    /// </summary>
    public class RecordList
    {
        uint m_nextRecordListId;
        ushort m_numRecords;
        ushort m_firstEntry;
        System.Collections.Generic.List<RecordEntry> m_recordEntries;

        public RecordList()
        {
            // The initial capacity of 1024 only presizes the list; it sets no limit on record
            // count.
            m_recordEntries = new System.Collections.Generic.List<RecordEntry>(1024);
        }

        /// <summary>
        /// Gets or sets the offset of the first entry in this list.
        /// </summary>
        /// <value>The offset of the first entry in this list.</value>
        [System.CLSCompliant(false)]
        public ushort FirstEntry
        {
            get
            {
                return m_firstEntry;
            }

            set
            {
                m_firstEntry = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of records in this list.
        /// </summary>
        /// <value>The record count.</value>
        [System.CLSCompliant(false)]
        public ushort RecordNumber
        {
            get
            {
                return m_numRecords;
            }

            set
            {
                m_numRecords = value;
            }
        }

        /// <summary>
        /// Gets or sets the record list ID of the next record list.
        /// </summary>
        /// <value>The record list Id of the next record list.</value>
        [System.CLSCompliant(false)]
        public uint NextRecordListId
        {
            get
            {
                return m_nextRecordListId;
            }

            set
            {
                m_nextRecordListId = value;
            }
        }

        /// <summary>
        /// Gets or sets the record entries in this list.
        /// </summary>
        /// <value>The record entries.</value>
        public System.Collections.Generic.List<RecordEntry> Entries
        {
            get
            {
                return m_recordEntries;
            }
            set
            {
                m_recordEntries = value;
            }
        }

        internal void Unserialize(System.IO.BinaryReader br, bool lazy)
        {
            m_nextRecordListId = HelperUtilities.ReadUInt32(br);
            m_numRecords = HelperUtilities.ReadUInt16(br);
            m_firstEntry = HelperUtilities.ReadUInt16(br);

            // If this is the default (0), there is one extra uint16 which we
            // need to read before the record list...
            if (m_numRecords > 0)
            {
                // With records present the two bytes just read as FirstEntry begin the first
                // entry, so the stream steps back to reread them.
                br.BaseStream.Position -= sizeof(ushort);
            }

            m_recordEntries.Clear();

            for (int i = 0; i < m_numRecords; i++)
            {
                var entry = new RecordEntry(br);
                m_recordEntries.Add(entry);

                // Each offset must be greater than the previous one.
                // If not, we're out of sync, and something went badly wrong.
                if (i > 0 && entry.Offset < m_recordEntries[i - 1].Offset)
                    throw new Exception("Invalid offset for record " + i);
            }

            // save this position
            long saved = br.BaseStream.Position;

            // find out the size of each block by subtracting one offset from the other.
            for (int i = 0; i < m_numRecords - 1; i++)
            {
                var pos = (int)m_recordEntries[i].Offset;
                var blockSize = (int)m_recordEntries[i + 1].Offset - pos;

                // The first record is always loaded eagerly; for example with offsets 80, 100 and
                // 150, record 0 loads 20 bytes now and record 1 stores 50 for later.
                if (lazy && i > 0)
                    m_recordEntries[i].BlockSize = blockSize;
                else
                    m_recordEntries[i].DeserializeData(br, blockSize);
            }

            if (m_numRecords > 0)
            {
                // for the last item, instead of relying on whatever offset value
                // might have been saved in the record list, we use the file length,
                // so we make sure to read to the end of the file.

                var pos = (int)m_recordEntries[m_numRecords - 1].Offset;
                // The last record runs to the end of the stream, so it swallows any trailing
                // bytes.
                var blockSize = (int)br.BaseStream.Length - pos;

                // A single record is loaded eagerly even in lazy mode.
                if (lazy && m_numRecords > 1)
                    m_recordEntries[m_numRecords - 1].BlockSize = blockSize;
                else
                    m_recordEntries[m_numRecords - 1].DeserializeData(br, blockSize);
            }

            // restore position
            br.BaseStream.Position = saved;
        }

        internal void Serialize(System.IO.BinaryWriter bw)
        {
            bw.Write(HelperUtilities.GetBytes(m_nextRecordListId));
            // Only m_numRecords entries are written; extra items in Entries are ignored, and fewer
            // items throw.
            bw.Write(HelperUtilities.GetBytes(m_numRecords));

            // special case: no records. for some reason you then need to write out the
            // start offset here, and the rest of the fields are skipped
            if (m_numRecords == 0)
                bw.Write(HelperUtilities.GetBytes(m_firstEntry));
            else
            {
                // write all the Entries
                for (int i = 0; i < m_numRecords; i++)
                {
                    RecordEntry entry = m_recordEntries[i];

                    // Applies the same ascending-offset check used when reading, so the file stays
                    // readable.
                    if (i > 0 && entry.Offset < m_recordEntries[i - 1].Offset)
                        throw new Exception("Invalid offset for record " + i);

                    entry.Serialize(bw);
                }
            }

            // serialize the data of all records
            for (int i = 0; i < m_numRecords; i++)
            {
                m_recordEntries[i].SerializeData(bw);
            }
        }
    }
}

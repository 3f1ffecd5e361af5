using System.IO;

namespace SharpPdb
{
    /// <summary>
    /// Loads every record's data eagerly during Unserialize, unlike LazyPdbFile.
    /// </summary>
    public class PdbFile
    {
        PdbHeader m_header;
        RecordList m_recordList;
        AppInfo m_appInfo;
        SortInfo m_sortInfo;


        public PdbFile()
        {
            m_header = new PdbHeader();
            m_recordList = new RecordList();
            m_appInfo = new AppInfo();
            m_sortInfo = new SortInfo();
        }

        /// <summary>
        /// Gets or sets the application info block.
        /// </summary>
        /// <value>The application info.</value>
        public AppInfo AppInfo
        {
            get { return m_appInfo; }
            set { m_appInfo = value; }
        }

        /// <summary>
        /// Gets or sets the sort info block.
        /// </summary>
        /// <value>The sort info.</value>
        public SortInfo SortInfo
        {
            get { return m_sortInfo; }
            set { m_sortInfo = value; }
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        public PdbHeader Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        /// <summary>
        /// Gets or sets the record list.
        /// </summary>
        /// <value>The record list.</value>
        public RecordList RecordList
        {
            get { return m_recordList; }
            set { m_recordList = value; }
        }

        /// <summary>
        /// Unserializes the PDB file from the specified stream.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        public virtual void Unserialize(Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open.
            BinaryReader reader = new BinaryReader(stream);

            m_header.Unserialize(reader);
            // Eager mode reads every record's data right away, so the stream may be closed after
            // this call.
            m_recordList.Unserialize(reader, false);

            // A zero id means the file has no application info block, so it is skipped.
            if (m_header.AppInfoId != 0)
            {
                m_appInfo.Unserialize(reader);
            }

            if (m_header.SortInfoId != 0)
            {
                m_sortInfo.Unserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the PDB file to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public virtual void Serialize(Stream stream)
        {
            // The writer is not flushed here, and RecordList.Serialize seeks, so the stream must
            // be seekable.
            BinaryWriter writer = new BinaryWriter(stream);

            m_header.Serialize(writer);
            m_recordList.Serialize(writer);

            if (m_header.AppInfoId != 0)
            {
                m_appInfo.Serialize(writer);
            }

            if (m_header.SortInfoId != 0)
            {
                m_sortInfo.Serialize(writer);
            }
        }
    }
}

using System.IO;

namespace SharpPdb
{
    /// <summary>
    /// A PDB file implementation that only loads the header and all entries for
    /// you right away, but not the entries themselves. This is much faster for
    /// large PDB files like AddressBook.
    /// 
    /// Additional advantage over PdbFile is a lower memory footprint as well.
    /// </summary>
    public class LazyPdbFile
    {
        /// <summary>
        /// All parts are created up front so Unserialize can fill them in place.
        /// </summary>
        public LazyPdbFile()
        {
            this.Header = new PdbHeader();
            this.RecordList = new RecordList();
            this.AppInfo = new AppInfo();
            this.SortInfo = new SortInfo();
        }

        /// <summary>
        /// Gets the application info block.
        /// </summary>
        /// <value>The application info.</value>
        public AppInfo AppInfo { get; private set; }

        /// <summary>
        /// Gets the sort info block.
        /// </summary>
        /// <value>The sort info.</value>
        public SortInfo SortInfo { get; private set; }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public PdbHeader Header { get; private set; }

        /// <summary>
        /// Gets the record list.
        /// </summary>
        /// <value>The record list.</value>
        public RecordList RecordList { get; private set; }

        /// <summary>
        /// Unserializes the PDB file from the specified stream.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        public void Unserialize(Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open.
            BinaryReader reader = new BinaryReader(stream);

            this.Header.Unserialize(reader);
            // Lazy mode defers record data reads to first access of RawData, so the stream must
            // stay open and readable until then.
            this.RecordList.Unserialize(reader, true);

            // A zero id means the file has no application info block.
            if (this.Header.AppInfoId != 0)
            {
                this.AppInfo.Unserialize(reader);
            }

            if (this.Header.SortInfoId != 0)
            {
                this.SortInfo.Unserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the PDB file to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public virtual void Serialize(Stream stream)
        {
            // The writer is not flushed here; the caller owns the stream and must flush it.
            BinaryWriter writer = new BinaryWriter(stream);

            // Header, then entry list, then record data, matching the order Unserialize reads them
            // in.
            this.Header.Serialize(writer);
            this.RecordList.Serialize(writer);

            if (this.Header.AppInfoId != 0)
            {
                this.AppInfo.Serialize(writer);
            }

            if (this.Header.SortInfoId != 0)
            {
                this.SortInfo.Serialize(writer);
            }
        }
    }
}

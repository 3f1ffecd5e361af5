using System;
using System.IO;
using System.Threading.Tasks;
using Ralmetra.Core.MobiSlim.Exceptions;
using SharpPdb;

namespace Ralmetra.Core.MobiSlim
{
    /// <summary>
    /// Reads only the headers of a MOBI/AZW book (a Palm database of type BOOK, creator MOBI), not its
    /// text, and rewrites the licence end in place through the stream it was loaded from.
    /// </summary>
    public class SlimMobiFile
    {
        private readonly Stream _stream;

        private SlimMobiFile(Stream stream, LazyPdbFile pdb)
        {
            _stream = stream;
            Title = pdb.Header.Name;

            var records = pdb.RecordList.Entries;
            if (records.Count == 0)
            {
                throw new SlimMobiException("The book has no records");
            }

            PrimaryHeader = new SlimMobiHeader(records[0].RawData, records[0].Offset);

            // A joint MOBI/KF8 file names the KF8 part's header record in the primary EXTH.
            uint? boundary = PrimaryHeader.Kf8Boundary;
            if (boundary.HasValue && boundary.Value < records.Count)
            {
                var kf8Record = records[(int)boundary.Value];
                SecondaryHeader = new SlimMobiHeader(kf8Record.RawData, kf8Record.Offset);
            }
        }

        /// <summary>The Palm database name, a title cut to 31 bytes.</summary>
        public string Title { get; }

        public SlimMobiHeader PrimaryHeader { get; }

        /// <summary>The KF8 part's header in a joint file, else null.</summary>
        public SlimMobiHeader SecondaryHeader { get; }

        public static SlimMobiFile Load(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var pdb = new LazyPdbFile();
            try
            {
                pdb.Unserialize(stream);
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentException || e is IOException)
            {
                throw new SlimMobiException("Not a Palm database: " + e.Message);
            }

            if (pdb.Header.PDBType != "BOOK" || pdb.Header.Creator != "MOBI")
            {
                throw new SlimMobiException($"Not a MOBI book: {pdb.Header.PDBType}{pdb.Header.Creator}");
            }

            return new SlimMobiFile(stream, pdb);
        }

        public static Task<SlimMobiFile> LoadAsync(Stream stream)
        {
            return Task.Run(() => Load(stream));
        }

        /// <summary>
        /// Writes the licence end into every header that carries one and flushes the stream.
        /// </summary>
        public void UpdateLicenseEnd(DateTime expiration)
        {
            foreach (var (header, offset) in WriteLicenseEnd(expiration))
            {
                _stream.Position = header.FileOffset + offset;
                _stream.Write(header.Record, offset, 8);
            }

            _stream.Flush();
        }

        public async Task UpdateLicenseEndAsync(DateTime expiration)
        {
            foreach (var (header, offset) in WriteLicenseEnd(expiration))
            {
                _stream.Position = header.FileOffset + offset;
                await _stream.WriteAsync(header.Record, offset, 8);
            }

            await _stream.FlushAsync();
        }

        private (SlimMobiHeader Header, int Offset)[] WriteLicenseEnd(DateTime expiration)
        {
            var written = new System.Collections.Generic.List<(SlimMobiHeader, int)>();
            foreach (var header in new[] { PrimaryHeader, SecondaryHeader })
            {
                if (header != null && header.TryWriteLicenseEnd(expiration, out int offset))
                {
                    written.Add((header, offset));
                }
            }

            if (written.Count == 0)
            {
                throw new SlimMobiException("The book has no licence end record");
            }

            return written.ToArray();
        }
    }
}

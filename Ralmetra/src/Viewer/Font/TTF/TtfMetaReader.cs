using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralmetra.Viewer.Font.TTF
{
    /// <summary>
    /// Reads the table directory of TrueType/OpenType files and from it only the head table (the
    /// macStyle bold/italic bits) and the name table (family 1, subfamily 2, full name 4). A file that
    /// cannot be opened or ends early yields no entry; a file whose first four bytes are no known
    /// sfnt version yields an entry without a valid header.
    /// </summary>
    public class TtfMetaReader : ITtfMetaReader
    {
        private const uint TrueTypeVersion = 0x00010000;
        private const uint AppleTrueTypeTag = 0x74727565; // "true"
        private const uint OpenTypeCffTag = 0x4F54544F; // "OTTO"
        private const uint HeadTableTag = 0x68656164; // "head"
        private const uint NameTableTag = 0x6E616D65; // "name"

        private const int MacStyleOffset = 44;
        private const int MacintoshPlatform = 1;
        private const int WindowsPlatform = 3;
        private const int WindowsEnglishUs = 0x0409;

        public IEnumerable<TtfMeta> ReadFiles(IEnumerable<string> ttfPaths)
        {
            foreach (var path in ttfPaths)
            {
                TtfMeta meta;
                try
                {
                    meta = ReadFile(path);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    continue;
                }

                yield return meta;
            }
        }

        private static TtfMeta ReadFile(string path)
        {
            var meta = new TtfMeta { FullPath = path };
            using var stream = File.OpenRead(path);
            using var reader = new BinaryReader(stream);
            try
            {
                ReadTables(stream, reader, meta);
            }
            catch (EndOfStreamException)
            {
                // A cut-off file keeps what was read before its end.
            }

            return meta;
        }

        private static void ReadTables(Stream stream, BinaryReader reader, TtfMeta meta)
        {

            var version = ReadUInt32(reader);
            meta.HasValidHeader = version == TrueTypeVersion || version == AppleTrueTypeTag || version == OpenTypeCffTag;
            if (!meta.HasValidHeader)
            {
                return;
            }

            var tableCount = ReadUInt16(reader);
            // searchRange, entrySelector, rangeShift
            stream.Seek(6, SeekOrigin.Current);

            for (var i = 0; i < tableCount && !meta.HasAllSupportedTables; i++)
            {
                var tag = ReadUInt32(reader);
                // checksum
                stream.Seek(4, SeekOrigin.Current);
                var offset = ReadUInt32(reader);
                var length = ReadUInt32(reader);
                if (tag != HeadTableTag && tag != NameTableTag)
                {
                    continue;
                }

                var next = stream.Position;
                stream.Seek(offset, SeekOrigin.Begin);
                var table = reader.ReadBytes((int)length);
                stream.Position = next;
                if (table.Length < length)
                {
                    throw new EndOfStreamException();
                }

                if (tag == HeadTableTag)
                {
                    ReadHead(table, meta);
                }
                else
                {
                    ReadNames(table, meta);
                }
            }
        }

        private static void ReadHead(byte[] table, TtfMeta meta)
        {
            if (table.Length < MacStyleOffset + 2)
            {
                return;
            }

            var macStyle = GetUInt16(table, MacStyleOffset);
            meta.IsBold = (macStyle & 0x1) != 0;
            meta.IsItalic = (macStyle & 0x2) != 0;
            meta.HasHeadTable = true;
        }

        /// <summary>
        /// Of several records for one name, a Windows (UTF-16) record wins over a Macintosh one and
        /// the US English Windows record over other languages; among equals the first is kept.
        /// </summary>
        private static void ReadNames(byte[] table, TtfMeta meta)
        {
            if (table.Length < 6)
            {
                return;
            }

            var recordCount = GetUInt16(table, 2);
            var stringsOffset = GetUInt16(table, 4);
            var ranks = new Dictionary<int, int>();

            for (var i = 0; i < recordCount && 6 + (i + 1) * 12 <= table.Length; i++)
            {
                var record = 6 + i * 12;
                var platform = GetUInt16(table, record);
                var language = GetUInt16(table, record + 4);
                var nameId = GetUInt16(table, record + 6);
                var length = GetUInt16(table, record + 8);
                var start = stringsOffset + GetUInt16(table, record + 10);
                if ((platform != MacintoshPlatform && platform != WindowsPlatform)
                    || (nameId != 1 && nameId != 2 && nameId != 4)
                    || start + length > table.Length)
                {
                    continue;
                }

                var rank = platform == MacintoshPlatform ? 0 : language == WindowsEnglishUs ? 2 : 1;
                if (ranks.TryGetValue(nameId, out var kept) && kept >= rank)
                {
                    continue;
                }

                ranks[nameId] = rank;
                var name = platform == WindowsPlatform
                    ? Encoding.BigEndianUnicode.GetString(table, start, length)
                    : Encoding.Latin1.GetString(table, start, length);
                switch (nameId)
                {
                    case 1:
                        meta.FontFamily = name;
                        break;
                    case 2:
                        meta.FontSubfamily = name;
                        break;
                    default:
                        meta.FontName = name;
                        break;
                }
            }

            meta.HasNameTable = true;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            var bytes = reader.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException();
            }

            return ((uint)bytes[0] << 24) | ((uint)bytes[1] << 16) | ((uint)bytes[2] << 8) | bytes[3];
        }

        private static int ReadUInt16(BinaryReader reader)
        {
            var bytes = reader.ReadBytes(2);
            if (bytes.Length < 2)
            {
                throw new EndOfStreamException();
            }

            return (bytes[0] << 8) | bytes[1];
        }

        private static int GetUInt16(byte[] buffer, int offset) => (buffer[offset] << 8) | buffer[offset + 1];
    }
}

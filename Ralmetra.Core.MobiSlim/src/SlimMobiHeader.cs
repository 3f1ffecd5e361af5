using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ralmetra.Core.MobiSlim.Exceptions;
using SharpPdb;

namespace Ralmetra.Core.MobiSlim
{
    /// <summary>
    /// One header record of a MOBI book (record 0, or the KF8 part's first record in a joint file):
    /// the PalmDOC header, the MOBI header and its EXTH records.
    /// </summary>
    public class SlimMobiHeader
    {
        // Offsets from the start of the header record.
        private const int TextLengthOffset = 4;
        private const int MobiMagicOffset = 16;
        private const int MobiHeaderLengthOffset = 20;
        private const int TextEncodingOffset = 28;
        private const int VersionOffset = 36;
        private const int FullNameOffsetOffset = 84;
        private const int FullNameLengthOffset = 88;
        private const int ExthFlagsOffset = 128;
        private const uint ExthPresentFlag = 0x40;
        private const int Utf8CodePage = 65001;

        // EXTH record types.
        internal const uint AuthorType = 100;
        internal const uint AsinType = 113;
        internal const uint Kf8BoundaryType = 121;
        internal const uint WatermarkType = 208;
        internal const uint LicenseEndType = 406;
        internal const uint SecondAsinType = 504;

        private readonly byte[] _record;
        private readonly Dictionary<uint, (int Offset, int Length)> _exth = new Dictionary<uint, (int, int)>();

        internal SlimMobiHeader(byte[] record, long fileOffset)
        {
            _record = record;
            FileOffset = fileOffset;

            if (record.Length < ExthFlagsOffset + 4 || Encoding.ASCII.GetString(record, MobiMagicOffset, 4) != "MOBI")
            {
                throw new SlimMobiException("The record has no MOBI header");
            }

            if ((ReadUInt32(ExthFlagsOffset) & ExthPresentFlag) != 0)
            {
                ReadExth(MobiMagicOffset + (int)ReadUInt32(MobiHeaderLengthOffset));
            }
        }

        /// <summary>Position of this header record in the file.</summary>
        internal long FileOffset { get; }

        public int Version => (int)ReadUInt32(VersionOffset);

        public int UncompressedTextLength => (int)ReadUInt32(TextLengthOffset);

        /// <summary>The book id the store wrote as the book's ASIN; none when the ASIN is not a number.</summary>
        public long? RalmetraBookId
        {
            get
            {
                string asin = ReadExthString(AsinType) ?? ReadExthString(SecondAsinType);
                return long.TryParse(asin?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out long id) ? id : (long?)null;
            }
        }

        public bool HasRalmetraWmTag => _exth.TryGetValue(WatermarkType, out var watermark) && watermark.Length > 0;

        /// <summary>The licence end (UTC) kept as 64-bit seconds since 1970; none when absent or zero.</summary>
        public DateTime? EndLicenseDate
        {
            get
            {
                if (!TryGetLicenseEndOffset(out int offset))
                {
                    return null;
                }

                long seconds = HelperUtilities.ReadInt64(_record, offset);
                return seconds == 0 ? (DateTime?)null : DateTime.UnixEpoch.AddSeconds(seconds);
            }
        }

        /// <summary>Record index of the KF8 part in a joint MOBI/KF8 file.</summary>
        internal uint? Kf8Boundary
        {
            get
            {
                if (!_exth.TryGetValue(Kf8BoundaryType, out var boundary) || boundary.Length != 4)
                {
                    return null;
                }

                uint index = HelperUtilities.ReadUInt32(_record, boundary.Offset);
                return index == uint.MaxValue ? (uint?)null : index;
            }
        }

        /// <summary>The full title stored in the MOBI header.</summary>
        public string ReadTitle()
        {
            int offset = (int)ReadUInt32(FullNameOffsetOffset);
            int length = (int)ReadUInt32(FullNameLengthOffset);
            if (length == 0 || offset + length > _record.Length)
            {
                return null;
            }

            return TextEncoding().GetString(_record, offset, length);
        }

        /// <summary>The first author (EXTH 100), or null.</summary>
        public string ReadAuthor()
        {
            return ReadExthString(AuthorType);
        }

        /// <summary>
        /// Sets the licence end in this header's record and returns the record offset it was written at.
        /// </summary>
        internal bool TryWriteLicenseEnd(DateTime expiration, out int offset)
        {
            if (!TryGetLicenseEndOffset(out offset))
            {
                return false;
            }

            DateTime utc = expiration.Kind == DateTimeKind.Local ? expiration.ToUniversalTime() : expiration;
            long seconds = (long)(utc - DateTime.UnixEpoch).TotalSeconds;
            HelperUtilities.WriteUInt32(_record, offset, (uint)(seconds >> 32));
            HelperUtilities.WriteUInt32(_record, offset + 4, (uint)seconds);
            return true;
        }

        internal byte[] Record => _record;

        private bool TryGetLicenseEndOffset(out int offset)
        {
            offset = 0;
            if (!_exth.TryGetValue(LicenseEndType, out var licenseEnd) || licenseEnd.Length != 8)
            {
                return false;
            }

            offset = licenseEnd.Offset;
            return true;
        }

        private void ReadExth(int start)
        {
            if (start + 12 > _record.Length || Encoding.ASCII.GetString(_record, start, 4) != "EXTH")
            {
                throw new SlimMobiException("The EXTH header is missing");
            }

            uint count = ReadUInt32(start + 8);
            int position = start + 12;
            for (uint i = 0; i < count; i++)
            {
                if (position + 8 > _record.Length)
                {
                    throw new SlimMobiException("An EXTH record runs past the header record");
                }

                uint type = ReadUInt32(position);
                int length = (int)ReadUInt32(position + 4);
                if (length < 8 || position + length > _record.Length)
                {
                    throw new SlimMobiException("An EXTH record has a wrong length");
                }

                // The first record of a type wins.
                _exth.TryAdd(type, (position + 8, length - 8));
                position += length;
            }
        }

        private string ReadExthString(uint type)
        {
            return _exth.TryGetValue(type, out var value) ? TextEncoding().GetString(_record, value.Offset, value.Length) : null;
        }

        private Encoding TextEncoding()
        {
            int codePage = (int)ReadUInt32(TextEncodingOffset);
            return codePage == Utf8CodePage ? Encoding.UTF8 : CodePagesEncodingProvider.Instance.GetEncoding(codePage) ?? Encoding.Latin1;
        }

        private uint ReadUInt32(int offset)
        {
            return HelperUtilities.ReadUInt32(_record, offset);
        }
    }
}

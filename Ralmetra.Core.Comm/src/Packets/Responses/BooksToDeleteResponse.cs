using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// A book whose licence ended: when it is to go from the device and from the server,
    /// counted from the server time of the response.
    /// </summary>
    public class BookToDeleteInfo
    {
        public long BookId { get; set; }
        public long RelativeTicksToDeleteFromDevice { get; set; }
        public long RelativeTicksToDeleteFromServer { get; set; }
    }

    /// <summary>
    /// The books to delete and the server time (UTC ticks); the books travel as one blob of
    /// 24-byte records.
    /// </summary>
    public sealed class BooksToDeleteResponse : AbstractDictionaryPacket
    {
        private enum Fields : ushort
        {
            ServerTime,
            Books
        }

        public BooksToDeleteResponse()
        {
            Type = (short)Enums.Commands.GET_BOOKS_TO_DELETE_OK;
        }

        internal BooksToDeleteResponse(BinaryReader reader) : base(reader)
        {
        }

        public DateTime ServerTimeUtc
        {
            get { return new DateTime(GetLong((ushort)Fields.ServerTime), DateTimeKind.Utc); }
            set { PutLong((ushort)Fields.ServerTime, value.ToUniversalTime().Ticks); }
        }

        public BookToDeleteInfo[] BookToDeleteInfos
        {
            get
            {
                var raw = GetItem((ushort)Fields.Books) ?? new byte[0];
                var result = new BookToDeleteInfo[raw.Length / 24];
                using (var reader = new BinaryReader(new MemoryStream(raw)))
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = new BookToDeleteInfo
                        {
                            BookId = reader.ReadInt64(),
                            RelativeTicksToDeleteFromDevice = reader.ReadInt64(),
                            RelativeTicksToDeleteFromServer = reader.ReadInt64()
                        };
                    }
                }
                return result;
            }
            set
            {
                using (var ms = new MemoryStream())
                using (var writer = new BinaryWriter(ms))
                {
                    foreach (var info in value)
                    {
                        writer.Write(info.BookId);
                        writer.Write(info.RelativeTicksToDeleteFromDevice);
                        writer.Write(info.RelativeTicksToDeleteFromServer);
                    }
                    writer.Flush();
                    PutItem((ushort)Fields.Books, ms.ToArray());
                }
            }
        }
    }
}

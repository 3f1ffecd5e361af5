// Stand-in for the product's book service (stubs/Server): what the Kindle desktop program's sessions get.
// A device activated with a Kindle's device code ("Kindle||...") lists the MOBI books as subscription
// items, gets a book as a link to its file (served at /kindle/content/<id>, a MOBI stamped with its id
// and the account's watermark), and its reading stats are kept in the state file. With a Kindle limit
// set, a Kindle activated beyond it holds no slot: its activation and logins answer the device limit
// reached until a recycle frees one for it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.MobiSlim;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string KindleContentPath = "/kindle/content/";

        /// <summary>Words per byte of a book file, for the word count the server does not keep (about six bytes a word).</summary>
        private const int BytesPerWord = 6;

        /// <summary>The recycles an account may make.</summary>
        public const int RecyclesAllowed = 3;

        /// <summary>The Kindles the account's subscription holds at once; null sets no limit.</summary>
        public int? KindleLimit { get; set; }

        private bool IsKindleSession(string sessionId)
        {
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out long deviceId))
            {
                return false;
            }

            lock (State)
            {
                return IsKindle(State.Devices.FirstOrDefault(d => d.Id == deviceId));
            }
        }

        private static bool IsKindle(Device device) =>
            device?.Code != null && Encoding.UTF8.GetString(Convert.FromBase64String(device.Code)).StartsWith("Kindle||", StringComparison.Ordinal);

        /// <summary>A new Kindle beyond the limit holds no slot. Callers hold the lock on State.</summary>
        private void PlaceKindle(Device device) =>
            device.OverLimit = IsKindle(device) && KindleLimit is int limit && State.Devices.Count(d => IsKindle(d) && !d.OverLimit) >= limit;

        private int RecyclesLeft => Math.Max(0, RecyclesAllowed - State.RecyclesUsed);

        /// <summary>A Kindle's answer tells the limit and the recycles left, and a Kindle without a slot the device limit reached.</summary>
        private void DescribeSlot(AbstractUnlimitedResponse response, Device device)
        {
            if (!IsKindle(device))
            {
                return;
            }

            lock (State)
            {
                DescribeKindles(response);
                if (device.OverLimit)
                {
                    response.ErrorCode = UnlimitedError.DeviceLimitReached;
                }
            }
        }

        /// <summary>The account's Kindle count and recycles left. Callers hold the lock on State.</summary>
        private void DescribeKindles(AbstractUnlimitedResponse response)
        {
            response.UnlimitedRecyclesLeft = RecyclesLeft;
            // A paid account holds one Kindle where no limit is given.
            response.MaxAllowedKindle = KindleLimit ?? (IsPaid ? 1 : 0);
        }

        /// <summary>
        /// A recycle gives the Kindle over the limit the slot of the one that has held it longest
        /// (the earliest activated), which from then on is over the limit; a Kindle with a slot needs
        /// none, and the account's recycles run out.
        /// </summary>
        private Packet Recycle(long deviceId)
        {
            lock (State)
            {
                var device = State.Devices.FirstOrDefault(d => d.Id == deviceId);
                var victim = State.Devices.Where(d => IsKindle(d) && !d.OverLimit).OrderBy(d => d.Id).FirstOrDefault();
                var status = device == null ? RecycleRequestOutcome.DeviceNotFound
                    : !device.OverLimit ? RecycleRequestOutcome.DeviceIsAlreadyUnlimited
                    : RecyclesLeft == 0 ? RecycleRequestOutcome.NoRecycleAttemptsLeft
                    : victim == null ? RecycleRequestOutcome.NoVictimFound
                    : RecycleRequestOutcome.OK;
                if (status == RecycleRequestOutcome.OK)
                {
                    victim.OverLimit = true;
                    device.OverLimit = false;
                    State.RecyclesUsed++;
                    State.Save();
                }

                return new RecycleResponse { Status = status, RecyclesLeft = RecyclesLeft };
            }
        }

        private Packet ListKindleDocuments(IEnumerable<Book> books) => DocumentList(books.Where(b => b.IsMobi).ToList(), KindleItem);

        private UnlimitedDocumentListItem KindleItem(Book book)
        {
            var item = SubscriptionItem(book);
            item.WordsCount = Math.Max(1, book.Length / BytesPerWord);
            return item;
        }

        /// <summary>
        /// A document part is the book's metadata block: one link to its file, which a Kindle
        /// session takes as the book source and the app as its EPUB or MOBI content.
        /// </summary>
        private Packet ContentLink(long documentId, long version, bool kindle)
        {
            var book = Library.Find(documentId) is { IsAudio: false } found ? found : throw new CoreError(Errors.ERR_UNKNOWN_DOC);
            if (version != 0 && version != book.Version)
            {
                throw new CoreError(Errors.ERR_INVALID_DOC_VERSION);
            }

            long length = ServedLength(book);
            var link = new UrlContentRef
            {
                Url = $"http://{Address}{KindleContentPath}{book.Id}",
                FileName = book.File,
                DownloadSize = length,
                FileMeta = new FileMetadata(book.File, (int)length)
                {
                    FileType = kindle ? DocumentContentType.BOOK_SOURCE : book.IsMobi ? DocumentContentType.MOBI : DocumentContentType.EPUB,
                },
            };
            var meta = new DocMetadata();
            meta.addItem(link);
            var data = new MemoryStream();
            meta.write(data);
            data.Position = 0;
            return new DocResp { CompressionMode = (byte)Compression.NO_COMPRESSION, DataStream = data };
        }

        /// <summary>Keeps the furthest word of each book the login's reading stats report.</summary>
        private void StoreReadingStats(LoginRequest request)
        {
            if (request.StatsCount == 0)
            {
                return;
            }

            lock (State)
            {
                foreach (var book in request.GetSessions())
                {
                    foreach (var session in book.GetSessions())
                    {
                        State.WordsRead.TryGetValue(book.BookId, out long words);
                        State.WordsRead[book.BookId] = Math.Max(words, session.WordCount);
                    }
                }

                State.Save();
            }
        }

        /// <summary>GET /kindle/content/&lt;id&gt;: the book's file, from the asked byte on ("Range: bytes=N-").</summary>
        private bool HandleKindleContent(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (request.HttpMethod != "GET" || !long.TryParse(path.Substring(KindleContentPath.Length), out long id) || Library.Find(id) is not { IsAudio: false } book)
            {
                return false;
            }

            byte[] file = Served(book);
            long from = 0;
            string range = request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                from = long.Parse(range.Substring(6).TrimEnd('-').Split('-')[0]);
                response.StatusCode = 206;
            }

            response.ContentType = "application/octet-stream";
            response.ContentLength64 = file.Length - from;
            response.OutputStream.Write(file, (int)from, (int)(file.Length - from));
            return true;
        }

        /// <summary>The book's file as /kindle/content/&lt;id&gt; serves it: a MOBI stamped for the Kindle.</summary>
        private byte[] Served(Book book)
        {
            byte[] file = File.ReadAllBytes(Library.PathOf(book));
            return book.IsMobi ? ForKindle(file, book.Id, _account) : file;
        }

        /// <summary>The length announced for the book's file: what is served of it.</summary>
        private long ServedLength(Book book) => book.IsMobi ? Served(book).Length : book.Length;

        /// <summary>
        /// The MOBI book as the service makes it for a Kindle: its first record's EXTH carries the book's
        /// id (113) and a watermark (208, the account's where the file has none), by which the app knows
        /// its books on the Kindle; the records after it move by what the first record grew. A file that
        /// carries both already is served as it is.
        /// </summary>
        private static byte[] ForKindle(byte[] file, long id, string watermark)
        {
            var header = SlimMobiFile.Load(new MemoryStream(file)).PrimaryHeader;
            if (header.RalmetraBookId == id && header.HasRalmetraWmTag)
            {
                return file;
            }

            int records = BinaryPrimitives.ReadUInt16BigEndian(file.AsSpan(76));
            int start = (int)BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan(78));
            int end = records > 1 ? (int)BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan(86)) : file.Length;
            byte[] first = file[start..end];
            uint U32(int at) => BinaryPrimitives.ReadUInt32BigEndian(first.AsSpan(at));
            int exth = 16 + (int)U32(20);
            var entries = new List<(uint Type, byte[] Data)>();
            for (int i = 0, at = exth + 12, count = (U32(128) & 0x40) != 0 ? (int)U32(exth + 8) : 0; i < count; i++, at += (int)U32(at + 4))
            {
                entries.Add((U32(at), first[(at + 8)..(at + (int)U32(at + 4))]));
            }

            entries.RemoveAll(entry => entry.Type == 113 || (entry.Type == 208 && !header.HasRalmetraWmTag));
            entries.Add((113, Encoding.ASCII.GetBytes(id.ToString())));
            if (!header.HasRalmetraWmTag)
            {
                entries.Add((208, Encoding.UTF8.GetBytes(watermark)));
            }

            byte[] name = first[(int)U32(84)..(int)(U32(84) + U32(88))];

            var record = new MemoryStream();
            record.Write(first, 0, exth);
            void Write(uint value)
            {
                Span<byte> bytes = stackalloc byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
                record.Write(bytes);
            }

            record.Write(Encoding.ASCII.GetBytes("EXTH"));
            Write((uint)(12 + entries.Sum(entry => 8 + entry.Data.Length)));
            Write((uint)entries.Count);
            foreach (var (type, data) in entries)
            {
                Write(type);
                Write((uint)(8 + data.Length));
                record.Write(data);
            }

            record.SetLength((record.Length + 3) / 4 * 4);
            record.Position = record.Length;
            long nameAt = record.Length;
            record.Write(name);
            record.SetLength((record.Length + 2 + 3) / 4 * 4);
            byte[] made = record.ToArray();
            BinaryPrimitives.WriteUInt32BigEndian(made.AsSpan(128), U32(128) | 0x40);
            BinaryPrimitives.WriteUInt32BigEndian(made.AsSpan(84), (uint)nameAt);

            byte[] stamped = [.. file[..start], .. made, .. file[end..]];
            for (int i = 1; i < records; i++)
            {
                var offset = stamped.AsSpan(78 + 8 * i);
                BinaryPrimitives.WriteUInt32BigEndian(offset, (uint)(BinaryPrimitives.ReadUInt32BigEndian(offset) + made.Length - first.Length));
            }

            return stamped;
        }
    }
}

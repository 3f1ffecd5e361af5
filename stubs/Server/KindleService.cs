// Stand-in for the product's book service (stubs/Server): what the Kindle desktop program's sessions get.
// A device activated with a Kindle's device code ("Kindle||...") lists the MOBI books as subscription
// items, gets a book as a link to its file (served at /kindle/content/<id>), and its reading stats are
// kept in the state file.
using System;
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

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string KindleContentPath = "/kindle/content/";

        /// <summary>Words per byte of a book file, for the word count the server does not keep (about six bytes a word).</summary>
        private const int BytesPerWord = 6;

        private bool IsKindleSession(string sessionId)
        {
            if (sessionId == null || !_sessions.TryGetValue(sessionId, out long deviceId))
            {
                return false;
            }

            lock (State)
            {
                var code = State.Devices.FirstOrDefault(d => d.Id == deviceId)?.Code;
                return code != null && Encoding.UTF8.GetString(Convert.FromBase64String(code)).StartsWith("Kindle||", StringComparison.Ordinal);
            }
        }

        private Packet ListKindleDocuments()
        {
            var books = Library.Books.Where(b => b.IsMobi).ToList();
            return DocumentList(books, book =>
            {
                var item = SubscriptionItem(book);
                item.WordsCount = Math.Max(1, book.Length / BytesPerWord);
                return item;
            });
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

            var link = new UrlContentRef
            {
                Url = $"http://{Address}{KindleContentPath}{book.Id}",
                FileName = book.File,
                DownloadSize = book.Length,
                FileMeta = new FileMetadata(book.File, (int)book.Length)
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

            byte[] file = File.ReadAllBytes(Library.PathOf(book));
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
    }
}

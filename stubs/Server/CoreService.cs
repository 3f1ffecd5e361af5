// Stand-in for the product's book service (stubs/Server): the binary core protocol at
// /svc/sync/core.aspx, packets read and written with Ralmetra.Core.Comm's own packet classes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Trash;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const long UserId = 1;

        /// <summary>Session id (32 characters) -> device id; sessions last while the server runs.</summary>
        private readonly ConcurrentDictionary<string, long> _sessions = new ConcurrentDictionary<string, long>();

        private void HandleCore(HttpListenerRequest request, HttpListenerResponse response)
        {
            Packet packet = RequestFactory.ReadHttpRequest(new BinaryReader(request.InputStream), request.Headers);
            Packet answer;
            try
            {
                answer = Answer(packet);
            }
            catch (CoreError e)
            {
                answer = new ErrorResponse(e.Error);
            }

            answer.ProtocolVersion = packet.ProtocolVersion;
            using var body = new MemoryStream();
            using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
            {
                answer.ToStream(writer);
            }

            response.ContentType = "application/octet-stream";
            response.ContentLength64 = body.Length;
            body.Position = 0;
            body.CopyTo(response.OutputStream);
        }

        private Packet Answer(Packet packet)
        {
            switch (packet)
            {
                case RegistrationRequestExt registration:
                    return Register(registration);
                case ActivateRequest activate:
                    return Activate(activate);
                case ExtAuthRequest { Command: ExtAuthRequest.AuthCommand.Activate } withToken:
                    return ActivateWithToken(withToken);
                case LoginRequest login:
                    return Login(login);
                case LoginWithoutDeviceRequest check:
                    var checkedLogin = new LoginUnlimitedResponse { RalmetraUserName = CheckAccount(Encoding.UTF8.GetBytes(check.User ?? string.Empty), Encoding.UTF8.GetBytes(check.Password ?? string.Empty)) };
                    SetSubscription(checkedLogin);
                    lock (State)
                    {
                        DescribeKindles(checkedLogin);
                    }

                    return checkedLogin;
                case LogoutRequestNew logout:
                    _sessions.TryRemove(logout.SessionId ?? string.Empty, out _);
                    return new Packet { Type = (short)Commands.LOGOUT_OK };
                case DocListRequest list:
                    CheckSession(list.SessionId);
                    return ListDocuments(list, IsKindleSession(list.SessionId));
                case DocRequest doc:
                    CheckSession(doc.SessionId);
                    return Download(doc.DocumentId, doc.RequestedVersion, new[] { new KeyValuePair<long, long>(0, -1) });
                case DocPartsRequest parts:
                    CheckSession(parts.SessionId);
                    return ContentLink(parts.DocumentId, parts.RequestedVersion, IsKindleSession(parts.SessionId));
                case SyncCustomListReq syncList:
                    CheckSession(syncList.SessionId);
                    return CompareSyncList(syncList);
                case ExportRequest export:
                    CheckSession(export.SessionId);
                    return StoreSyncItems(export, ProtocolVersions.HandlesDictForSyncItems(export.PacketVersion));
                case ImportRequest import:
                    CheckSession(import.SessionId);
                    return LoadSyncItems(import);
                case TrashSyncRequest trash:
                    CheckSession(trash.SessionId);
                    return SyncTrash(trash);
                case Ralmetra.Core.Comm.Packets.Requests.Audio.AudioFileRequest audio:
                    CheckSession(audio.SessionId);
                    return AudioFileLink(audio);
                case Ralmetra.Core.Comm.Packets.Requests.Audio.AudioMappingRequest mapping:
                    CheckSession(mapping.SessionId);
                    return AudioMapping(mapping);
                case GetReferralUrlRequest referral:
                    lock (State)
                    {
                        var owner = State.Devices.FirstOrDefault(d => d.Id == referral.DeviceId) ?? throw new CoreError(Errors.ERR_DEVICE_NOT_ACTIVATED);
                        return new GetReferralUrlResponse { Url = ReferralUrl(owner.Login ?? _account) };
                    }
                default:
                    throw new CoreError(Errors.ERR_UNIMPLEMENTED);
            }
        }

        /// <summary>A referral link of the account: an address on this service.</summary>
        private string ReferralUrl(string login) => $"http://{Address}/invite/{Uri.EscapeDataString(login)}";

        /// <summary>Registration keeps a new account of the request's login and password and activates the device for it; a login taken is refused.</summary>
        private Packet Register(RegistrationRequestExt request)
        {
            string login = Encoding.UTF8.GetString(request.User ?? Array.Empty<byte>());
            lock (State)
            {
                if (login == _account || State.Accounts.Any(a => a.Login == login))
                {
                    throw new CoreError(Errors.ERR_REGISTER_LOGIN_NOT_UNIQUE);
                }

                State.Accounts.Add(new Account { Login = login, Password = Encoding.UTF8.GetString(request.Password ?? Array.Empty<byte>()), Email = request.Email });
                State.Save();
            }

            return Activate(request);
        }

        /// <summary>Activation registers the device code under a device id, for the account that activates it; only an account may activate.</summary>
        private Packet Activate(ActivateRequest request) => Activate(CheckAccount(request.User, request.Password), request.DeviceCode);

        /// <summary>Activation with a token the operator sign-in page issued (OperatorLogin) activates the device for the account it was issued to, the token standing for its password; an unknown token is refused.</summary>
        private Packet ActivateWithToken(ExtAuthRequest request)
        {
            string login;
            lock (State)
            {
                if (request.Token == null || !State.OperatorTokens.TryGetValue(request.Token, out login))
                {
                    throw new CoreError(Errors.ERR_INVALID_TOKEN);
                }
            }

            var response = Activate(login, request.DeviceCode);
            response.Token = request.Token;
            return response;
        }

        private ActivationUnlimitedResponse Activate(string login, byte[] deviceCode)
        {
            string code = Convert.ToBase64String(deviceCode ?? Array.Empty<byte>());
            Device device;
            lock (State)
            {
                device = State.Devices.FirstOrDefault(d => d.Code == code);
                if (device == null)
                {
                    device = new Device { Id = State.NextDeviceId++, Code = code };
                    PlaceKindle(device);
                    State.Devices.Add(device);
                }

                device.Login = login;
                State.Save();
            }

            // The account is the app's own kind (PLAY), whose users may delete it from the app.
            var response = new ActivationUnlimitedResponse { DeviceId = device.Id, UserId = UserId, UserLogin = login, AccountDomain = Ralmetra.Core.Comm.Domain.PLAY, UserReferralUrl = ReferralUrl(login) };
            SetSubscription(response);
            DescribeSlot(response, device);
            return response;
        }

        private Packet Login(LoginRequest request)
        {
            string login = CheckAccount(request.User, request.Password);
            Device device;
            lock (State)
            {
                device = State.Devices.FirstOrDefault(d => d.Id == request.DeviceId) ?? throw new CoreError(Errors.ERR_DEVICE_NOT_ACTIVATED);
            }

            StoreReadingStats(request);
            string sessionId = Guid.NewGuid().ToString("N");
            _sessions[sessionId] = request.DeviceId;
            var response = new LoginUnlimitedResponse { SessionId = sessionId, RalmetraUserName = login };
            SetSubscription(response);
            DescribeSlot(response, device);
            return response;
        }

        /// <summary>No subscription unless an in-process caller set a paid period (see SetPaidUntil), which is the price list's first plan.</summary>
        private void SetSubscription(AbstractUnlimitedResponse response)
        {
            response.ServerTimestampUtc = DateTime.UtcNow;
            response.State = IsPaid ? UnlimitedState.PERIOD : UnlimitedState.NEW_USER;
            response.StateExpiresUtc = IsPaid ? _paidUntil.Value : DateTime.UtcNow;
            if (IsPaid)
            {
                response.UnlimitedPacketName = Plans[0].Name;
            }
        }

        /// <summary>The account's login, when the password is its own.</summary>
        private string CheckAccount(byte[] user, byte[] password)
        {
            string login = Encoding.UTF8.GetString(user ?? Array.Empty<byte>());
            return IsAccount(login, Encoding.UTF8.GetString(password ?? Array.Empty<byte>())) ? login : throw new CoreError(Errors.ERR_WRONG_PASS);
        }

        private void CheckSession(string sessionId)
        {
            if (sessionId == null || !_sessions.ContainsKey(sessionId))
            {
                throw new CoreError(Errors.ERR_AUTH_EXPIRED);
            }
        }

        /// <summary>
        /// A list asked with an options filter (the app's full sync, a Kindle's sync on the phone) comes
        /// in pages of subscription items, the last item of a page carrying the token of the next; the
        /// page after the last is empty. Without one, the plain document list (a Kindle's: its books).
        /// </summary>
        private Packet ListDocuments(DocListRequest request, bool kindle)
        {
            var reader = new BinaryReader(new MemoryStream(request.FilterData ?? Array.Empty<byte>()));
            var filters = Enumerable.Range(0, request.FilterCount).Select(_ => AbstractQueryFilter.readFilter(reader)).ToList();
            var options = filters.OfType<OptionsFilter>().FirstOrDefault();

            // A single item's list names the document by its id.
            var id = filters.FirstOrDefault(filter => filter.Type == (short)FilterTypes.ID)?.Argument as long?;
            var named = Library.Books.Where(book => id == null || book.Id == id).ToList();
            if (options == null)
            {
                return kindle ? ListKindleDocuments(named) : ListDocuments(named);
            }

            var books = options.Options.NextPageToken == LastPageToken ? new List<Book>()
                : named.Where(book => !kindle || book.IsMobi).ToList();
            return DocumentList(books, book =>
            {
                var item = kindle ? KindleItem(book) : SubscriptionItem(book);
                item.ContentType = book.IsAudio ? DocumentContentType.AUDIO : book.IsMobi ? DocumentContentType.MOBI : DocumentContentType.EPUB;
                item.NextPageToken = LastPageToken;
                DescribeAudio(item, book);
                return item;
            });
        }

        private UnlimitedDocumentListItem SubscriptionItem(Book book) => new UnlimitedDocumentListItem
        {
            Id = book.Id,
            Name = book.Title,
            Publisher = book.Author,
            Size = (int)ServedLength(book),
            Version = book.Version,
        };

        private static DocListResp DocumentList(IReadOnlyCollection<Book> books, Func<Book, AbstractListItem> toItem)
        {
            using var raw = new MemoryStream();
            foreach (var book in books)
            {
                byte[] bytes = toItem(book).toByteArray();
                raw.Write(bytes, 0, bytes.Length);
            }

            return new DocListResp { DocumentCount = books.Count, RawData = raw.ToArray() };
        }

        private const string LastPageToken = "last";

        /// <summary>The category of books in the plain list (the older engine's category ids: 1 applications, 2 books, 3 papers).</summary>
        private const long BookCategory = 2;

        private static Packet ListDocuments(IReadOnlyCollection<Book> books)
        {
            return DocumentList(books, book =>
            {
                var item = new DocumentListItem { Id = book.Id, Name = book.Title, Publisher = book.Author, Size = (int)book.Length, Version = book.Version };
                item.encodeCategoryAndFileType(BookCategory, book.IsAudio, book.IsEpub, false, book.IsMobi);
                return item;
            });
        }

        /// <summary>The file's bytes, or the parts asked for (offset, length; -1 = to the end).</summary>
        private Packet Download(long documentId, long version, IEnumerable<KeyValuePair<long, long>> parts)
        {
            // An audiobook comes chapter by chapter (AudioFileRequest), not as one file.
            var book = Library.Find(documentId) is { IsAudio: false } found ? found : throw new CoreError(Errors.ERR_UNKNOWN_DOC);
            if (version != 0 && version != book.Version)
            {
                throw new CoreError(Errors.ERR_INVALID_DOC_VERSION);
            }

            byte[] file = File.ReadAllBytes(Library.PathOf(book));
            var data = new MemoryStream();
            foreach (var (offset, length) in parts)
            {
                if (offset < 0 || offset > file.Length)
                {
                    throw new CoreError(Errors.ERR_UNKNOWN_FILE_PART);
                }

                data.Write(file, (int)offset, (int)(length < 0 ? file.Length - offset : Math.Min(length, file.Length - offset)));
            }

            data.Position = 0;
            return new DocResp { CompressionMode = (byte)Compression.NO_COMPRESSION, DataStream = data };
        }

        /// <summary>
        /// Compares the client's items of one kind with the stored ones: the client imports what the
        /// server holds newer or only, and exports what it holds newer or only. Every item named
        /// either way counts as synced with the device now. The app asks for a book's bookmarks and
        /// quotes together (text fragments): the book's id first, then those of its fragments.
        /// </summary>
        private Packet CompareSyncList(SyncCustomListReq request)
        {
            bool fragments = request.ItemType == CustomSyncType.TextFragments;
            var kinds = fragments ? new[] { CustomSyncType.Bookmark.ToString(), CustomSyncType.Quote.ToString() } : new[] { request.ItemType.ToString() };
            var response = new SyncCustomListResp();
            lock (State)
            {
                var synced = SyncedBy(request.SessionId);
                long now = Now;
                var stored = State.SyncItems.Where(r => kinds.Contains(r.Kind)).ToDictionary(r => r.Key);
                long? book = fragments ? AbstractBookSyncItem.InterpretId(request.Items[0].Id).Id : null;
                foreach (var item in request.Items.Skip(fragments ? 1 : 0))
                {
                    string key = Convert.ToBase64String(item.Id);
                    if (!stored.Remove(key, out var record))
                    {
                        // New here (a new bookmark's or quote's kind shows only in its export).
                        response.addExportItem(item);
                        continue;
                    }

                    string syncedId = record.Kind + "/" + key;
                    long edited = Edited(item.TimeStamp, synced, syncedId, now);
                    synced[syncedId] = now;
                    if (record.Modified < edited)
                    {
                        response.addExportItem(item);
                    }
                    else if (record.Modified > edited)
                    {
                        AddImport(response, record, fragments);
                    }
                    else
                    {
                        response.addUnchangedItem(item);
                    }
                }

                // A removed bookmark or quote names no book: it is offered to each device that has not synced it since.
                foreach (var record in stored.Values.Where(r => book == null || Read(r) is BookmarkSyncItem item
                             && (item.Removed ? !(synced.TryGetValue(r.Kind + "/" + r.Key, out long last) && last >= r.Modified) : item.BookId == book)))
                {
                    AddImport(response, record, fragments);
                    synced[record.Kind + "/" + record.Key] = now;
                }

                State.Save();
            }

            return response;
        }

        /// <summary>A stored item to import; a bookmark's or quote's id carries its kind's prefix when asked together, as the app reads them.</summary>
        private static void AddImport(SyncCustomListResp response, SyncRecord record, bool fragments)
        {
            var id = new SyncItemId(Convert.FromBase64String(record.Key), record.Modified);
            if (fragments)
            {
                response.AddImportItem(id, Enum.Parse<CustomSyncType>(record.Kind));
            }
            else
            {
                response.addImportItem(id);
            }
        }

        private static AbstractSyncItem Read(SyncRecord record) => AbstractSyncItem.read(new BinaryReader(new MemoryStream(record.Data)), record.WithDictionary);

        /// <summary>The server's clock, in milliseconds: the time a stored item was written, and a device last synced one.</summary>
        private static long Now => DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>The items the session's device synced, each with the time it last did.</summary>
        private Dictionary<string, long> SyncedBy(string sessionId) => State.Devices.First(d => d.Id == _sessions[sessionId]).Synced;

        /// <summary>
        /// When, in the server's clock, the device edited an item: the apps stamp an edit with the
        /// milliseconds since their last sync of the item (1 never synced, 0 unchanged), which is read
        /// from when the device last synced it here (now if it never did); 0 and 1 stay older than
        /// anything stored.
        /// </summary>
        private static long Edited(long stamp, Dictionary<string, long> synced, string id, long now) =>
            stamp <= 1 ? stamp : (synced.TryGetValue(id, out long last) ? last : now) + stamp;

        private Packet StoreSyncItems(ExportRequest request, bool withDictionary)
        {
            var response = new ExportResponse();
            lock (State)
            {
                var synced = SyncedBy(request.SessionId);
                long now = Now;
                foreach (var item in request.Items.SelectMany(AsStored))
                {
                    var id = item.SynchronizationId;
                    string kind = item.Type.ToString(), key = Convert.ToBase64String(id.Id), syncedId = kind + "/" + key;
                    var record = State.SyncItems.FirstOrDefault(r => r.Kind == kind && r.Key == key);
                    if (record == null)
                    {
                        record = new SyncRecord { Kind = kind, Key = key };
                        State.SyncItems.Add(record);
                    }

                    if (record.Modified <= Edited(item.ModificationTimestamp, synced, syncedId, now))
                    {
                        using var bytes = new MemoryStream();
                        using (var writer = new BinaryWriter(bytes, Encoding.UTF8, true))
                        {
                            item.toStream(writer);
                        }

                        record.Modified = now;
                        record.WithDictionary = withDictionary;
                        record.Data = bytes.ToArray();
                    }

                    synced[syncedId] = now;

                    if (item is AbstractBookSyncItem bookItem)
                    {
                        response.add(bookItem);
                    }
                }

                State.Save();
            }

            return response;
        }

        /// <summary>
        /// A renamed collection is kept under its new name, the one the apps know it by once synced,
        /// and its old name as removed, so the devices that still hold that name drop it (a new one
        /// comes with its name as both).
        /// </summary>
        private static IEnumerable<AbstractSyncItem> AsStored(AbstractSyncItem item)
        {
            if (item is not ShelfSyncItem { IsRenamed: true, Removed: false } renamed || renamed.NewName == renamed.UniqueName)
            {
                return new[] { item };
            }

            var current = new ShelfSyncItem(renamed.NewName) { ModificationTimestamp = renamed.ModificationTimestamp };
            foreach (var book in renamed.Items)
            {
                current.addItem(book);
            }

            return new AbstractSyncItem[] { new ShelfSyncItem(renamed.UniqueName) { Removed = true, ModificationTimestamp = renamed.ModificationTimestamp }, current };
        }

        private Packet LoadSyncItems(ImportRequest request)
        {
            var response = new ImportResp();
            lock (State)
            {
                foreach (var (type, id) in request.Items)
                {
                    string kind = type.ToString(), key = Convert.ToBase64String(id.Id);
                    var record = State.SyncItems.FirstOrDefault(r => r.Kind == kind && r.Key == key)
                        ?? throw new CoreError(Errors.ERR_NO_SUCH_USER_ITEM);
                    response.add(Read(record));
                }
            }

            return response;
        }

        private Packet SyncTrash(TrashSyncRequest request)
        {
            lock (State)
            {
                State.Trash = State.Trash.Union(request.TrashedItemIds ?? Array.Empty<long>())
                    .Except(request.RestoredItemIds ?? Array.Empty<long>()).ToList();
                State.Save();
                var trashed = State.Trash.ToArray();
                return new TrashSyncResponse
                {
                    TrashedItemIds = trashed,
                    RestoredItemIds = Library.Books.Select(b => b.Id).Except(trashed).ToArray(),
                };
            }
        }

        private sealed class CoreError : Exception
        {
            public CoreError(Errors error) : base(error.ToString())
            {
                Error = error;
            }

            public Errors Error { get; }
        }
    }
}

/*
 * Fetches from the server the list of books to delete and has the repository mark them for
 * removal. It returns their book ids. The server's clock and the device's clock are passed along
 * together. The constructor rejects null dependencies. Each run logs its start, the server
 * response time and the total time. Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Realms;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Mobile.Sync.Publications
{
    public class RemovePublicationSyncService : IRemovePublicationSyncService
    {
        private readonly IPublicationSyncRepository _publicationRepository;

        public RemovePublicationSyncService(Realm realm, IRealmFactory realmFactory)
        {
            if (realm == null)
                throw new ArgumentNullException(nameof(realm));

            if (realmFactory == null)
                throw new ArgumentNullException(nameof(realmFactory));

            // The repository is bound to the given realm for the service's lifetime.
            _publicationRepository = realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm);
        }

        public IEnumerable<long> SyncForRemoval(ICoreConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            // One stopwatch times both the server round trip and the whole call.
            var swtach = Stopwatch.StartNew();
            this.LogDebug($"{nameof(SyncForRemoval)} synchronize started");

            try
            {
                var response = connection.GetBooksToDeleteInfo();
                this.LogDebug($"{nameof(SyncForRemoval)} server response received in {swtach.ElapsedMilliseconds} ms");

                // ServerTimeUtc is marked as UTC whatever its Kind is, so the cast gives a zero
                // offset. Without this, an Unspecified value would be read as local time.
                var serverTime = (DateTimeOffset)DateTime.SpecifyKind(response.ServerTimeUtc, DateTimeKind.Utc);
                var localTime = DateTimeOffset.UtcNow;

                // Both timestamps go to MarkForRemoval together with the delete list.
                _publicationRepository.MarkForRemoval(response.BookToDeleteInfos, serverTime, localTime);

                // The Select is lazy and runs when the caller enumerates it, after the finally
                // block has already logged.
                return response.BookToDeleteInfos.Select(x => x.BookId);
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(SyncForRemoval)} error during sync", ex);

                throw;
            }
            finally
            {
                swtach.Stop();
                this.LogDebug($"{nameof(SyncForRemoval)} synchronize finished in {swtach.ElapsedMilliseconds} ms");
            }
        }
    }
}

/*
 * Runs a two-way rating sync between the local publication store and the server. It collects
 * locally changed ratings and sends their ids to the server. The server's answer splits them into
 * items to import and items to export. Imports are kept only for publications found locally by
 * remote id. Local ratings the server asks for are exported first, then imported ones are written
 * through the repository. Local changes the import did not touch are marked as synchronized, so
 * the repository must be bound to the realm before any call. Failures are logged and rethrown, and
 * timing is logged in every case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Realms;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Rating
{
    public class PublicationRatingSyncService : IPublicationRatingSyncService
    {
        private readonly ILogService _logService;
        private readonly IPublicationSyncRepository _publicationRepository;
        /// <summary>
        /// Uses the runtime type's full name, so a derived class logs under its own name.
        /// </summary>
        private string Tag => GetType().FullName;

        public PublicationRatingSyncService(Realm realm, IRealmFactory realmFactory, ILogService logService)
        {
            _logService = logService;
            // Every repository call in this service goes through the realm passed here.
            _publicationRepository = realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm);
        }

        public void SyncRating(ICoreConnection connection)
        {
            // No local id is passed, so GetRatingsToSync receives None as its only filter
            // argument.
            DoSync(connection, Option.None<Guid>());
        }

        private void DoSync(ICoreConnection connection, Option<Guid> localId)
        {
            var w = Stopwatch.StartNew();
            _logService.Debug(Tag, "Rating sync started");

            try
            {
                //get data to sync - local and remote 
                var ratingSyncInfo = CreateDataToSync(connection, localId);

                //export
                if (ratingSyncInfo.ExportItem.Any())
                {
                    var swExport = Stopwatch.StartNew();
                    connection.Export(ratingSyncInfo.ExportItem.ToList());
                    swExport.Stop();
                    _logService.Debug(Tag, $"Rating sync export finished in {swExport.ElapsedMilliseconds} ms");
                }

                //import
                var updatedPublicationsId = new List<Guid>();
                // An import call also follows any export, even when the server reported nothing to
                // import.
                if (ratingSyncInfo.ImportRequest.NeedsImport || ratingSyncInfo.ExportItem.Any())
                {
                    var swImport = Stopwatch.StartNew();
                    updatedPublicationsId = ImportRatingsFromServer(connection, ratingSyncInfo.ImportRequest).ToList();
                    swImport.Stop();
                    _logService.Debug(Tag, $"Rating sync import finished in {swImport.ElapsedMilliseconds} ms");
                }

                //publication that not need sync
                var notUpdatePublication = ratingSyncInfo.LocalModifiedPublicationsId.Except(updatedPublicationsId);

                //update ratingSynchronizedTimestamp for publications which have not been updated
                UpdateRatingSynchronized(notUpdatePublication);
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, "Error during syncing ratings. Message: " + ex.Message);
                // The bare throw keeps the original stack, so the caller sees the failure after
                // the warning is logged.
                throw;
            }
            finally
            {
                w.Stop();
                // Total time is logged in finally, so it also appears when the sync fails.
                _logService.Debug(Tag, $"Sync finished in {w.ElapsedMilliseconds} in ms");
            }
        }

        private RatingSyncInfo CreateDataToSync(ICoreConnection connection, Option<Guid> localId)
        {
            // Ratings are grouped by ItemId and the first item of each group is kept. Without
            // this, ToDictionary would throw on a duplicate key, and one item could be exported
            // twice.
            var localModifiedPublications = _publicationRepository.GetRatingsToSync(localId)
                    .Select(p => new RatingExportSyncItem(p))
                    .GroupBy(p => p.ItemId)
                    .ToDictionary(x=>x.Key, item=>item.First());

            // Sends the ids of local changes. The response returns ImportItems and ExportItems
            // relative to those ids.
            var syncResponse = connection.GetSyncList(localModifiedPublications.Keys.ToArray(), CustomSyncType.Rating);

            var ratingsToUpdate = new List<BookSyncId>();

            if(syncResponse.ImportItems.Any())
            {
                foreach (var item in syncResponse.ImportItems)
                {
                    var importItem = new BookSync(item);

                    var publication = _publicationRepository.GetPublicationByRemoteId(importItem.Id);
                    // Server items whose remote id has no local publication are skipped and never
                    // requested.
                    if (publication.HasValue)
                    {
                        var ratingBookSyncId = new BookSyncId
                        {
                            Id = importItem.Id,
                            Version = importItem.Version
                        };

                        ratingsToUpdate.Add(ratingBookSyncId);
                    }
                }
            }

            var importRequest = new ImportRequest();
            importRequest.AddRange(ratingsToUpdate, CustomSyncType.Rating);

            var exportMetaInfoList = syncResponse.ExportItems.Select(exportItem => localModifiedPublications[exportItem].RatingExportItem).ToList();

            return new RatingSyncInfo(importRequest, exportMetaInfoList);
        }

        private IEnumerable<Guid> ImportRatingsFromServer(ICoreConnection connection, ImportRequest importRequest)
        {
            var published = connection.LoggedImport(importRequest);
            // Imported items are grouped by SynchronizationId, so the repository receives all
            // parts of one sync item together.
            return ImportRemoteMetaUpdates(published.GroupBy(x=>x.SynchronizationId, x=>x)).ToList();
        }

        private IEnumerable<Guid> ImportRemoteMetaUpdates(IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> updates)
        {
            var orderedUpdates = updates.ToList();
            // An empty import skips the repository call and yields no updated ids.
            if (!orderedUpdates.Any())
            {
                return Enumerable.Empty<Guid>();
            }

            return _publicationRepository.ImportRemoteRatings(orderedUpdates);
        }

        //update ratingSynchronizedTimestamp for publications which have not been updated
        private void UpdateRatingSynchronized(IEnumerable<Guid> notUpdatePublicationsId)
        {
            // Materializes the deferred Except query once, so it is not evaluated twice below.
            var notUpdatePublicationList = notUpdatePublicationsId.ToList();
            if (!notUpdatePublicationList.Any())
                return;

            _publicationRepository.SetRatingSynchronized(notUpdatePublicationList);
        }
    }
}

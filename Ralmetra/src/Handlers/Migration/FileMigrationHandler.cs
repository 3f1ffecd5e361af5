/*
 * Re-fetches publication covers and deletes directories named by migration events. The constructor
 * resolves its services from the container and subscribes to SampleFound events; each event
 * deletes its directory, and failures are logged. MigrateFiles wraps cover migration in a Unit
 * observable, catching and logging any exception from MigrateCovers. Each publication not marked
 * local-only has its cover deleted and a miniature queued. Recently read ones go first; the rest
 * follow with untrashed before trashed, and newest first download first within each group. Dispose
 * ends the event subscription.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Cover;

namespace Ralmetra.Handlers.Migration
{
    public class FileMigrationHandler : IFileMigrationHandler
    {
        private readonly IRealmFactory _realmFactory;
        private readonly ICoverDownloadService _coverDownloadService;
        private readonly IPublicationFileService _publicationFileService;
        /// <summary>
        /// Holds the event subscription so that Dispose can release it.
        /// </summary>
        private readonly SerialDisposable _eventsSubscription = new SerialDisposable();
        private IPublicationAvailabilityService _availabilityService;

        public FileMigrationHandler(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            _coverDownloadService = container.Resolve<ICoverDownloadService>();
            _publicationFileService = container.Resolve<IPublicationFileService>();
            _availabilityService = container.Resolve<IPublicationAvailabilityService>();
            // Subscribes during construction, so events are handled for as long as the handler is
            // not disposed.
            _eventsSubscription.Disposable = EventsHub.EventsStream<MigrationEvents.SampleFound>().RunInTaskObserveOnTask().Subscribe(HandleSampleFound);
        }

        private void HandleSampleFound(MigrationEvents.SampleFound ev)
        {
            // A failed delete is logged here, so the exception does not propagate out of the event
            // handler.
            try
            {
                _publicationFileService.DeleteDirectory(ev.Directory);
            }
            catch (Exception ex)
            {
                this.LogWarning($"Failed to remove directory {ev.Directory}", ex);
            }
        }

        public IObservable<Unit> MigrateFiles()
        {
            return ObservableFactory.CreateUnit(() =>
            {
                try
                {
                    MigrateCovers();
                }
                catch (Exception ex)
                {
                    this.LogWarning("Failed to migrate files", ex);
                }
            });
        }

        private void MigrateCovers()
        {
            _realmFactory.UseRepository<IPublicationRepository>(repo =>
            {
                // Ids queued in the first pass; the second pass skips them, so no publication is
                // queued twice.
                var recentlyReadPublications = new System.Collections.Generic.HashSet<Guid>();

                // Recently read publications from the availability service, called with 12, are
                // queued ahead of all others.
                foreach (var publication in _availabilityService.AvailableRecentlyRead(repo, 12).Where(x => !x.IsLocalOnly))
                {
                    recentlyReadPublications.Add(publication.LocalId);
                    // The old cover is deleted before a miniature is queued for download.
                    _publicationFileService.DeleteCover(publication);
                    _coverDownloadService.EnqueueMiniature(publication);
                }

                // OrderBy on a bool puts untrashed (false) before trashed (true). For example, an
                // untrashed publication downloaded long ago is queued before a trashed one
                // downloaded yesterday.
                foreach (var publication in repo.GetAllPublications().AsEnumerable<IPublication>()
                             .Where(x => !x.IsLocalOnly && !recentlyReadPublications.Contains(x.LocalId))
                             .OrderBy(x => x.IsTrashed)
                             .ThenByDescending(x => x.FirstDownloadDate))
                {
                    _publicationFileService.DeleteCover(publication);
                    _coverDownloadService.EnqueueMiniature(publication);
                }
            });
        }

        public void Dispose()
        {
            _eventsSubscription.Dispose();
        }
    }
}

/*
 * Broadcasts in-process events about publications, shelves (exposed as collections), trash,
 * download stops, audio chapters and text fragments through Rx subjects. Callers raise events
 * through the controller methods, each of which pushes one Guid or Unit into its subject, and
 * listeners subscribe to the matching read-only observable property. Added and removed events for
 * publications and shelves also come from Realm change notifications, but only after Init has run
 * OnInitialized. The explicit methods work without Init.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Shelves;
using Realms;

namespace Ralmetra.Mobile.Db.Publications
{
    public class PublicationNotificationService : IPublicationNotificationService, IPublicationNotificationController
    {
        /// <summary>
        /// Lazy creates the single instance on first access to Instance, and its default mode lets
        /// only one thread run the factory. The private constructor leaves Instance as the only way
        /// to get the service.
        /// </summary>
        static readonly Lazy<PublicationNotificationService> Lazy =
            new Lazy<PublicationNotificationService>(() => new PublicationNotificationService());

        public static PublicationNotificationService Instance { get { return Lazy.Value; } }

        /// <summary>
        /// Holds the two Realm notification tokens added in OnInitialized so they stay referenced.
        /// The capacity of 2 matches those two subscriptions.
        /// </summary>
        CompositeDisposable _subscriptions = new CompositeDisposable(2);

        /// <summary>
        /// Plain subjects replay nothing, so a listener receives only events raised after it
        /// subscribes. Unit streams carry no data, so listeners must re-query to learn what
        /// changed.
        /// </summary>
        readonly ISubject<Unit> _publicationAddedStream = new Subject<Unit>();
        readonly ISubject<Unit> _publicationRemovedStream = new Subject<Unit>();
        readonly ISubject<Guid> _publicationForceRefreshStream = new Subject<Guid>();
        readonly ISubject<Guid> _stopDownloadStream = new Subject<Guid>();
        readonly ISubject<Unit> _trashesChangesStream = new Subject<Unit>();

        readonly ISubject<Unit> _collectionAddedStream = new Subject<Unit>();
        readonly ISubject<Unit> _collectionRemovedStream = new Subject<Unit>();
        readonly ISubject<Guid> _collectionPublicationsChangeStream = new Subject<Guid>();

        readonly ISubject<Unit> _synchrobookCreatedStream = new Subject<Unit>();

        readonly ISubject<Guid> _audioChapterRefreshSubject = new Subject<Guid>();

        readonly ISubject<Unit> _textFragmentChangedStream = new Subject<Unit>();

        PublicationNotificationService()
        {
        }

        /// <summary>
        /// AsObservable hides the subject, so consumers can subscribe but cannot push values into
        /// the stream.
        /// </summary>
        public IObservable<Unit> PublicationAddedStream
        {
            get { return _publicationAddedStream.AsObservable(); }
        }

        public IObservable<Unit> PublicationRemovedStream
        {
            get { return _publicationRemovedStream.AsObservable(); }
        }

        public IObservable<Guid> PublicationForceRefreshStream
        {
            get { return _publicationForceRefreshStream.AsObservable(); }
        }

        public IObservable<Guid> StopDownloadRequestStream
        {
            get { return _stopDownloadStream.AsObservable(); }
        }

        public IObservable<Unit> TrashesChangeStream
        {
            get { return _trashesChangesStream.AsObservable(); }
        }

        public IObservable<Unit> CollectionAddedStream
        {
            get { return _collectionAddedStream.AsObservable(); }
        }

        public IObservable<Unit> CollectionRemovedStream
        {
            get { return _collectionRemovedStream.AsObservable(); }
        }

        public IObservable<Guid> CollectionPublicationsChangeStream
        {
            get { return _collectionPublicationsChangeStream.AsObservable(); }
        }

        public IObservable<Unit> SynchrobookCreatedStream
        {
            get { return _synchrobookCreatedStream.AsObservable(); }
        }

        public IObservable<Guid> AudioChapterRefreshStream
        {
            get { return _audioChapterRefreshSubject.AsObservable(); }
        }

        public IObservable<Unit> TextFragmentsChangedStream =>
            _textFragmentChangedStream.AsObservable();

        /// <summary>
        /// OnNext runs every current subscriber synchronously on the calling thread before this
        /// method returns.
        /// </summary>
        public void StopDownloadRequest(Guid publicationId)
        {
            _stopDownloadStream.OnNext(publicationId);
        }

        public void TrashesChanges()
        {
            _trashesChangesStream.OnNext(Unit.Default);
        }

        public void CollectionPublicationsChanges(Guid collectionId)
        {
            _collectionPublicationsChangeStream.OnNext(collectionId);
        }

        /// <summary>
        /// Listeners receive the id only. The debug log records each request.
        /// </summary>
        public void PublicationForceRefresh(Guid publicationId)
        {
            this.LogDebug($"PublicationForceRefresh publicationId={publicationId}");
            _publicationForceRefreshStream.OnNext(publicationId);
        }

        /// <summary>
        /// This stream is also fed by shelf deletions in OnInitialized, so one change can reach
        /// listeners twice, once from here and once from Realm.
        /// </summary>
        public void CollectionRemoved()
        {
            _collectionRemovedStream.OnNext(Unit.Default);
        }

        public void CollectionAdded()
        {
            _collectionAddedStream.OnNext(Unit.Default);
        }

        public void SynchrobookCreated()
        {
            _synchrobookCreatedStream.OnNext(Unit.Default);
        }

        public void RefreshAudioChapter(Guid audioChapterLocalId)
        {
            _audioChapterRefreshSubject.OnNext(audioChapterLocalId);
        }

        public void NotifyTextFragmentsChanged()
        {
            _textFragmentChangedStream.OnNext(Unit.Default);
        }

        /// <summary>
        /// Each call subscribes again and runs OnInitialized again, so a second call adds a second
        /// pair of Realm subscriptions and doubles every Realm-driven event.
        /// </summary>
        public void Init()
        {
            ObservableFactory.CreateUnit(OnInitialized).RunInUIObserveOnUI().Subscribe();
        }

        void OnInitialized()
        {
            // The token is kept in _subscriptions. Insertions and deletions in the Publication
            // collection are turned into Unit events, while modifications are ignored.
            _subscriptions.Add(
                RealmHolder.Instance.All<Publication>()
                    .SubscribeForNotifications(
                        (sender, changes, error) =>
                        {
                            // Realm's first callback reports the initial state with null changes,
                            // so rows that already exist raise no event.
                            if (changes == null)
                            {
                                return;
                            }

                            // One event is raised per notification batch, whatever the count. For
                            // example, deleting three publications in one write gives one removed
                            // event. If a batch has both deletions and insertions, the removed
                            // event fires before the added event.
                            if (changes.DeletedIndices.Any())
                            {
                                _publicationRemovedStream.OnNext(Unit.Default);
                            }

                            if (changes.InsertedIndices.Any())
                            {
                                _publicationAddedStream.OnNext(Unit.Default);
                            }
                        }));

            // Shelf insertions and deletions are published on the collection streams, using the
            // same rules as the publication handler above.
            _subscriptions.Add(
                RealmHolder.Instance.All<Shelf>()
                    .SubscribeForNotifications(
                        (sender, changes, error) =>
                        {
                            if (changes == null)
                            {
                                return;
                            }

                            if (changes.DeletedIndices.Any())
                            {
                                _collectionRemovedStream.OnNext(Unit.Default);
                            }

                            if (changes.InsertedIndices.Any())
                            {
                                _collectionAddedStream.OnNext(Unit.Default);
                            }
                        }));
        }
    }
}

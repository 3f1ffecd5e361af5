using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Kindle.Db.Publications;

/// <summary>
/// Watches the Kindle database's publications (once Init ran) and tells added and removed ones.
/// </summary>
public class KindlePublicationNotificationService : IKindlePublicationNotificationService, IKindlePublicationNotificationController
{
    private readonly CompositeDisposable _subscriptions = new();
    private readonly ISubject<Unit> _publicationAddedStream = new Subject<Unit>();
    private readonly ISubject<Unit> _publicationRemovedStream = new Subject<Unit>();

    public IObservable<Unit> PublicationAddedStream => _publicationAddedStream.AsObservable();

    public IObservable<Unit> PublicationRemovedStream => _publicationRemovedStream.AsObservable();

    /// <summary>
    /// Realm tells changes on a thread with a run loop, so the watch starts on the UI thread.
    /// </summary>
    public void Init() => ObservableFactory.CreateUnit(OnInitialized).RunInUIObserveOnUI().Subscribe();

    private void OnInitialized()
    {
        var realm = IoCContainer.Instance.Resolve<IKindleRealmFactory>().GetInstance();
        _subscriptions.Add(realm.All<KindlePublication>().SubscribeForNotifications((_, changes, _) =>
        {
            // The first call holds the publications already stored: no change.
            if (changes == null)
            {
                return;
            }

            if (changes.DeletedIndices.Any())
            {
                _publicationRemovedStream.OnNext(Unit.Default);
            }

            if (changes.InsertedIndices.Any())
            {
                _publicationAddedStream.OnNext(Unit.Default);
            }
        }));
    }
}

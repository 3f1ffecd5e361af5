/*
 * Turns changes to the stored external accounts into two signal streams, one for removals and one
 * for additions, shared through a lazily created singleton. Init schedules the realm subscription
 * through RunInUIObserveOnUI. Until then neither stream emits, and subscribers receive only a
 * Unit, never which account changed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Realms;

namespace Ralmetra.Mobile.Db.Settings
{
    public class SettingsNotificationService : ISettingsNotificationService, ISettingsNotificationController
    {
#pragma warning disable RECS0108 // Warns about static fields in generic types
        private static readonly Lazy<SettingsNotificationService> Lazy
            = new Lazy<SettingsNotificationService>(() => new SettingsNotificationService());
#pragma warning restore RECS0108 // Warns about static fields in generic types

        public static SettingsNotificationService Instance => Lazy.Value;

        public IObservable<Unit> ExternalAccountAddedStream => _externalAccountAddedStream.AsObservable();

        public IObservable<Unit> ExternalAccountRemovedStream => _externalAccountRemovedStream.AsObservable();

        public void Init()
        {
            ObservableFactory.CreateUnit(OnInitialized)
                .RunInUIObserveOnUI()
                .Subscribe(_ => OnInitialized());
        }

        private void OnInitialized()
        {
            _subscription.Disposable = RealmHolder.Instance.All<ExternalAccount>()
                .SubscribeForNotifications((sender, changes, error) =>
                {
                    // Realm calls back once with null changes when the initial results are ready;
                    // that call reports no change and is ignored.
                    if (changes == null)
                    {
                        return;
                    }

                    // A batch holding both deletions and insertions emits on both streams,
                    // removals first; a batch of modifications alone emits nothing.
                    if (changes.DeletedIndices.Any())
                    {
                        _externalAccountRemovedStream.OnNext(Unit.Default);
                    }

                    if (changes.InsertedIndices.Any())
                    {
                        _externalAccountAddedStream.OnNext(Unit.Default);
                    }
                });
        }

        private readonly ISubject<Unit> _externalAccountAddedStream = new Subject<Unit>();
        private readonly ISubject<Unit> _externalAccountRemovedStream = new Subject<Unit>();
        /// <summary>
        /// Assigning a new subscription disposes the previous one, so running OnInitialized again
        /// replaces the notification handler instead of adding a second.
        /// </summary>
        private readonly SerialDisposable _subscription = new SerialDisposable();
    }
}

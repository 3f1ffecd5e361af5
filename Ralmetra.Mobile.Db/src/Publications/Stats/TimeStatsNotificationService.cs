/*
 * Sends a domain event whenever time-stats records are inserted into the database. Init runs
 * OnInitialized through the ObservableFactory and RunInUIObserveOnUI helpers; the first run
 * subscribes to Realm notifications on all TimeStats, and every later run returns early. The lock
 * and the volatile flag keep the subscription from being created twice.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Realms;


namespace Ralmetra.Mobile.Db.Publications.Stats
{
    public static class TimeStatsNotificationService
    {
        public static void Init()
        {
            ObservableFactory.CreateUnit(OnInitialized)
                .RunInUIObserveOnUI()
                .Subscribe();
        }

        private static void OnInitialized()
        {
            lock (InitSync)
            {
                if (_isInitialized)
                {
                    return;
                }

                _isInitialized = true;

                // The SerialDisposable keeps the notification token referenced for the process
                // lifetime; Realm stops delivering notifications once the token is disposed.
                Subscription.Disposable = RealmHolder
                    .Instance
                    .All<TimeStats>()
                    .SubscribeForNotifications<TimeStats>((sender, changes, error) =>
                    {
                        // Realm passes null changes on the first callback and when an error is
                        // reported, so neither publishes an event.
                        if (changes == null)
                        {
                            return;
                        }

                        if (changes.InsertedIndices.Any())
                        {
                            DomainEvents.TimeStatsAdded.Publish();
                        }
                    });
            }
        }


        private static volatile bool _isInitialized;
        private static readonly object InitSync = new object();
        /// <summary>
        /// Static and never disposed here, so the subscription lives as long as the app.
        /// </summary>
        private static readonly SerialDisposable Subscription = new SerialDisposable();
    }
}

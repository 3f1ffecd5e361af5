using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Reader.Sync.CustomSync.Auto;
using Ralmetra.Reader.Sync.Events;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// The older engine's sync (Ralmetra.Reader.Sync's SyncManager, its auto sync and the catalogue's account
    /// data) behind the app's sync interface; the synchrobooks that a sync links are given as
    /// notifications. Versions are found by their id in the engine's database.
    /// </summary>
    public class SyncManagerWrapper : ISyncManager, ISynchrobookNotificationService
    {
        private int _updatingShelves;
        private int _updatingAccountBalance;

        private static SyncManager Engine => SyncManager.Instance;

        public List<long> UpdateToAudiobookPendingDocumentIds { get; set; } = new List<long>();

        public bool AutoSyncEnabled => AutoSyncHandler.IsAutoSyncEnabled;

        public bool InProgress => Engine.IsInProgress;

        public bool IsDoingUpdate => Engine.IsDoingUpdate;

        public bool IsUpdatingShelves => _updatingShelves > 0;

        public bool IsUpdatingAccountBalance => _updatingAccountBalance > 0;

        public DateTime? LastAccountBalanceUpdate { get; private set; }

        public IObservable<SynchrobookNotification> SynchrobookMergedStream =>
            Observable.FromEvent<SynchrobookEmergeEventArgs>(h => Engine.OnSynchrobookEmerged += h, h => Engine.OnSynchrobookEmerged -= h)
                .Select(args => new SynchrobookNotification(args.Audiobook.Id, args.Ebook.Id));

        public void UpdateAll()
        {
            Engine.updateAll();
        }

        public void UpdateShelves()
        {
            Interlocked.Increment(ref _updatingShelves);
            try
            {
                Engine.UpdateShelves();
            }
            finally
            {
                Interlocked.Decrement(ref _updatingShelves);
            }
        }

        public void WaitForSyncEnd()
        {
            Engine.WaitForSyncEnd();
        }

        /// <summary>
        /// Sends the version's reading data (metadata and position) through the auto sync's queue.
        /// </summary>
        public void SyncVersionInfo(IVersionInfo versionInfo)
        {
            var version = VersionInfo.getById(versionInfo.Id);
            if (version != null)
            {
                AutoSyncHandler.syncBookData(version);
            }
        }

        public void SyncBookRating(IVersionInfo verionInfo)
        {
            var version = VersionInfo.getById(verionInfo.Id);
            if (version != null)
            {
                AutoSyncHandler.syncBookRating(version);
            }
        }

        public bool ShouldUpdateToAudiobook(long documentId)
        {
            return UpdateToAudiobookPendingDocumentIds.Contains(documentId);
        }

        public bool RemoveFromPendingDocumentIds(long documentId)
        {
            return UpdateToAudiobookPendingDocumentIds.Remove(documentId);
        }

        /// <summary>
        /// The server's position of the version, imported into it; none when the token was
        /// cancelled first, the server has none, or the import failed (logged).
        /// </summary>
        public IEnumerable<long> RetriveCurrentRemotePosition(IVersionInfo versionInfo, CancellationTokenSource tokenSrc)
        {
            var version = VersionInfo.getById(versionInfo.Id);
            if (version == null || tokenSrc.IsCancellationRequested)
            {
                return Enumerable.Empty<long>();
            }
            try
            {
                var position = Engine.ImportRemotePosition(version);
                return position.HasValue && !tokenSrc.IsCancellationRequested ? new[] { position.Value } : Enumerable.Empty<long>();
            }
            catch (Exception e)
            {
                Ralmetra.Core.Utils.Diag.Log.Warning(this, "failed to get the remote position of version {0}: {1}", versionInfo.Id, e);
                return Enumerable.Empty<long>();
            }
        }

        /// <summary>
        /// Refreshes the account's balance and subscription state from the catalogue; while it
        /// runs IsUpdatingAccountBalance is set, and a success is stamped in
        /// LastAccountBalanceUpdate.
        /// </summary>
        public bool UpdateAccountBalance()
        {
            Interlocked.Increment(ref _updatingAccountBalance);
            try
            {
                var updated = new BuyHandler(new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost)).UpdateAccountData();
                if (updated)
                {
                    LastAccountBalanceUpdate = DateTime.Now;
                }
                return updated;
            }
            finally
            {
                Interlocked.Decrement(ref _updatingAccountBalance);
            }
        }

        public Task<bool> UpdateAccountBalanceAsync()
        {
            return Task.Run(() => UpdateAccountBalance());
        }

        /// <summary>
        /// Each subscriber is told of every subscription update the engine receives, with the
        /// access and brand it had seen before (those at its subscription, then the last told).
        /// </summary>
        public IObservable<UnlimitedAccessChangeEventArgs> ObserveUnlimitedAccessChange()
        {
            return Observable.Defer(() =>
            {
                var hadAccess = HasUnlimitedAccess();
                var lastBrand = Config.Instance.UserBrand;
                return Observable.FromEvent<UnlimitedStateUpdateEventArgs>(h => Engine.OnReceivedUnlimitedUpdate += h, h => Engine.OnReceivedUnlimitedUpdate -= h)
                    .Select(_ =>
                    {
                        var change = new UnlimitedAccessChangeEventArgs(hadAccess, HasUnlimitedAccess(), lastBrand, Config.Instance.UserBrand);
                        hadAccess = change.HasAccess;
                        lastBrand = change.CurrentUserBrand;
                        return change;
                    });
            });
        }

        /// <summary>
        /// The catalogue shows only the subscription's content while the account has access.
        /// </summary>
        public void SetShowOnlyUnlimitedContentInCatalogueFlag()
        {
            Config.Instance.GuiSettings.ShowOnlyUnlimitedContentInCatalogue = HasUnlimitedAccess();
        }

        public IObservable<Unit> ObserveDoingUpdateFinished()
        {
            return Observable.FromEvent(h => Engine.OnDoingUpdateFinished += h, h => Engine.OnDoingUpdateFinished -= h);
        }

        private static bool HasUnlimitedAccess()
        {
            var access = Config.Instance.GetUnlimitedAccess();
            return access != UnlimitedAccess.None && access != UnlimitedAccess.AccountDataIncorrect;
        }
    }
}

/*
 * Declares the sync coordinator: full and shelf-only updates, per-version sync of metadata and
 * ratings, and account balance refresh in both blocking and Task forms, with progress flags that
 * callers can poll. It also keeps the document ids pending an upgrade to audiobook, and exposes
 * observables for unlimited-access changes and for the end of an update.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common.Comm
{
    public interface ISyncManager
    {
        void UpdateAll();
	    void UpdateShelves();

        void WaitForSyncEnd();

        void SyncVersionInfo(IVersionInfo versionInfo);

        List<long> UpdateToAudiobookPendingDocumentIds { get; set; }

        bool ShouldUpdateToAudiobook(long documentId);

        bool RemoveFromPendingDocumentIds(long documentId);

        bool AutoSyncEnabled { get; }

        /// <summary>
        /// Takes a CancellationTokenSource rather than a token, so the caller owns cancellation.
        /// </summary>
        IEnumerable<long> RetriveCurrentRemotePosition(IVersionInfo versionInfo, CancellationTokenSource tokenSrc);

        bool InProgress { get; }
        bool IsDoingUpdate { get; }
        bool IsUpdatingShelves { get; }
        bool IsUpdatingAccountBalance { get; }
        DateTime? LastAccountBalanceUpdate { get; }
        bool UpdateAccountBalance();
        Task<bool> UpdateAccountBalanceAsync();

        IObservable<UnlimitedAccessChangeEventArgs> ObserveUnlimitedAccessChange();

        void SetShowOnlyUnlimitedContentInCatalogueFlag();

        IObservable<System.Reactive.Unit> ObserveDoingUpdateFinished();

        void SyncBookRating(IVersionInfo verionInfo);

    }
}

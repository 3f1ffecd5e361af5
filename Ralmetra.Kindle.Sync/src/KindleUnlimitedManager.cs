/*
 * Stores Unlimited subscription responses in the Unlimited info repository. One overload also
 * records the furthest reading points for publications, but only when the stored Unlimited info
 * allows it. Both overloads share one lock, so a reset and update from one call cannot interleave
 * with another's.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Kindle.Sync.Stats;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync
{
    public class KindleUnlimitedManager : IKindleUnlimitedManager
    {
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly object _processLock = new ();

        public KindleUnlimitedManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
        }

        public void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse)
        {
            if (unlimitedResponse == null)
            {
                throw new ArgumentNullException(nameof(unlimitedResponse));
            }

            // The lock covers only the repository work. The finished log is written after the lock
            // is released.
            lock (_processLock)
            {
                this.LogDebug($"{nameof(ProcessUnlimitedResponse)} started");
                _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository>(
                    unlimitedInfoRepository => InternalProcessUnlimitedResponse(unlimitedResponse, unlimitedInfoRepository));
            }
            this.LogDebug($"{nameof(ProcessUnlimitedResponse)} finished");
        }

        public void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse, IList<ReadBookData> readingStats)
        {
            if (unlimitedResponse == null)
            {
                throw new ArgumentNullException(nameof(unlimitedResponse));
            }

            if (readingStats == null)
            {
                throw new ArgumentNullException(nameof(readingStats));
            }

            lock (_processLock)
            {
                this.LogDebug($"{nameof(ProcessUnlimitedResponse)} started");
                _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository>(
                    unlimitedInfoRepository => InternalProcessUnlimitedResponse(unlimitedResponse, unlimitedInfoRepository));

                // The check runs after the response has already been passed to Update, so it reads
                // the info as just processed, not the state from before the call.
                if (CanUpdateLastKnownReadingPoints())
                {
                    UpdateLastKnownReadingPoints(readingStats);
                }
            }
            this.LogDebug($"{nameof(ProcessUnlimitedResponse)} finished");
        }

        private void InternalProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse, IKindleUnlimitedInfoRepository unlimitedInfoRepository)
        {
            var currentUnlimitedInfo = unlimitedInfoRepository.GetCurrent();
            this.LogDebug($"{nameof(InternalProcessUnlimitedResponse)} " +
                          $"{nameof(currentUnlimitedInfo.State)} {currentUnlimitedInfo.State} -> {unlimitedResponse.State} " +
                          $"{nameof(currentUnlimitedInfo.ErrorCode)} {currentUnlimitedInfo.ErrorCode} -> {unlimitedResponse.ErrorCode}");

            // A state change clears the stored info before the new response is written. Example: a
            // stored NEW_USER state followed by a response in a different state triggers Reset and
            // then Update, while the same state goes straight to Update.
            if (currentUnlimitedInfo.State != unlimitedResponse.State)
            {
                unlimitedInfoRepository.Reset();
            }
            unlimitedInfoRepository.Update(unlimitedResponse);
        }

        private bool CanUpdateLastKnownReadingPoints()
        {
            return _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository, bool>(
                repo =>
                {
                    var info = repo.GetCurrent();
                    // All three must hold. For example, ErrorCode Ok with SecondsTillExpiration 0
                    // returns false, and so does any info whose state is NEW_USER.
                    var result = info.ErrorCode == UnlimitedError.Ok 
                                 && info.SecondsTillExpiration > 0
                                 && info.State != UnlimitedState.NEW_USER;
                    return result;
                });
        }

        private void UpdateLastKnownReadingPoints(IList<ReadBookData> readingStats)
        {
            this.LogDebug($"{nameof(UpdateLastKnownReadingPoints)} for {readingStats.Count} items");
            _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(
                repo =>
                {
                    foreach (var item in readingStats)
                    {
                        // An item whose LocalId matches no stored publication is skipped without
                        // error, because MatchSome runs only on a found value.
                        repo.GetById(item.LocalId)
                            .MatchSome(x => x.UpdateLastFurthestReadingPoint(item.FurthestPoint));
                    }
                });

        }
    }
}

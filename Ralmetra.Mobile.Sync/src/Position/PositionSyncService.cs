/*
 * Synchronizes reading positions between the local Realm database and a backend through
 * IPositionSyncHandler. Remote fetches run on the thread pool and can be throttled per remote id
 * by an optional interval. Their results arrive through RemotePositionStream rather than as return
 * values. A send skips a position already sent for the same local id unless forced, and it can be
 * scheduled after a delay, optionally repeating, with one cancellable pending send per local id
 * and owner pair. Both directions skip sample, manual and local-only publications and do nothing
 * while auto-sync is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Db.Publications;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Sync.Position
{
    public class PositionSyncService : IPositionSyncService
    {
        private readonly ISettingsReader _settingsReader;
        private readonly IRealmFactory _realmFactory;
        private readonly IPositionSyncHandler _positionSyncHandler;
        private readonly IConnectivity _networkService;

        /// <summary>
        /// Token of the latest remote fetch. A new fetch cancels it, so at most one fetch is
        /// tracked at a time, whatever the publication.
        /// </summary>
        private Option<CancellationTokenSource> _getRemotePositionCancellationTokenSrc;
        /// <summary>
        /// Newest delay token per local id and owner pair. Entries are overwritten but stay in the
        /// dictionary after cancellation.
        /// </summary>
        private readonly Dictionary<DelayRequest, CancellationTokenSource> _tokens = new();
        /// <summary>
        /// Last position sent per local id, or -1 when there was none. The owner is not part of the
        /// key.
        /// </summary>
        private readonly Dictionary<Guid, long> _sentPositions = new();
        /// <summary>
        /// Start time of the last remote fetch per remote id, read by ShouldGetRemotePosition for
        /// throttling.
        /// </summary>
        private readonly Dictionary<long, DateTimeOffset> _remoteRequestsTimes = new();
        /// <summary>
        /// Each lock guards one dictionary: this one guards the request times, _sentSyncLock the
        /// sent positions, and _getSyncLock the delay tokens.
        /// </summary>
        private readonly object _remoteRequestSync = new();
        private readonly object _sentSyncLock = new();
        private readonly object _getSyncLock = new();
        /// <summary>
        /// Subject.OnNext calls subscribers synchronously, so they run on the fetch's thread-pool
        /// thread.
        /// </summary>
        private readonly ISubject<RemotePositionResult> _remotePositionSubject = new Subject<RemotePositionResult>();

        /// <summary>
        /// Dependencies are resolved once from the given container.
        /// </summary>
        public PositionSyncService(IContainer container)
        {
            _settingsReader = container.Resolve<ISettingsReader>();
            _realmFactory = container.Resolve<IRealmFactory>();
            _positionSyncHandler = container.Resolve<IPositionSyncHandler>();
            _networkService = container.Resolve<IConnectivity>();
        }

        /// <summary>
        /// AsObservable hides the subject, so consumers can only subscribe and cannot push results.
        /// </summary>
        public IObservable<RemotePositionResult> RemotePositionStream => _remotePositionSubject.AsObservable();

        /// <summary>
        /// Same as the three-argument overload with no throttling interval.
        /// </summary>
        public async Task GetRemotePosition(Guid localId, Option<long> localPosition)
        {
            await GetRemotePosition(localId, localPosition, Option.None<TimeSpan>());
        }

        /// <summary>
        /// Returns quietly when auto-sync is off, the device is offline, the publication is not
        /// eligible or the interval has not elapsed. A fetched position arrives later on
        /// RemotePositionStream, never as this task's result.
        /// </summary>
        public async Task GetRemotePosition(Guid localId, Option<long> localPosition, Option<TimeSpan> intervalOrNone)
        {
            this
                .DebugInfo($"GetRemotePosition {nameof(localId)}={localId} {nameof(localPosition)}={localPosition} {nameof(intervalOrNone)}={intervalOrNone}");

            if (!IsAutoSyncEnabled() || !IsNetworkConnected())
            {
                return;
            }

            await CreatePositionImportSyncItem(localId)
                .MatchAsync(async (positionSyncItem) =>
                {
                    if (!ShouldGetRemotePosition(positionSyncItem.RemoteId, intervalOrNone))
                    {
                        this.DebugInfo(
                            $"GetRemotePosition time interval between position requests for item is too short");
                        return;
                    }

                    // Cancels any earlier fetch, even one for another publication, before
                    // registering the new token.
                    CancelGetRemotePosition();
                    var tokenSrc = new CancellationTokenSource();
                    _getRemotePositionCancellationTokenSrc = tokenSrc.Some();
                    // Passing the token to Task.Run only keeps the work from starting if it is
                    // already cancelled. The same source is also passed to the handler.
                    await Task.Run(() => RetrieveCurrentRemotePosition(positionSyncItem, localPosition, tokenSrc),
                        tokenSrc.Token);
                }, () =>
                {
                    this.DebugInfo(
                        $"GetRemotePosition no valid publication for local id={localId}");
                });
        }

        private bool IsAutoSyncEnabled()
        {
            var isAutoSyncEnabled = _settingsReader.GetSettings(
                (IAccountSettings account) => account.AutoSyncEnabled);
            if (!isAutoSyncEnabled)
            {
                this.DebugInfo($"{nameof(IsAutoSyncEnabled)} is false");
            }

            return isAutoSyncEnabled;
        }

        private bool IsNetworkConnected()
        {
            var isNetworkConnected = _networkService.IsConnected;
            if (!isNetworkConnected)
            {
                this.DebugInfo($"{nameof(IsNetworkConnected)} is false");
            }

            return isNetworkConnected;
        }

        /// <summary>
        /// None means no throttling. With an interval, a fetch is allowed when there was no earlier
        /// request or when that request's time plus the interval has passed. For example, after a
        /// request at 10:00:00 with 30 s, a fetch is refused at 10:00:20 and allowed from 10:00:30.
        /// </summary>
        private bool ShouldGetRemotePosition(long remoteId, Option<TimeSpan> intervalOrNone)
        {
            return intervalOrNone
                .Map(interval =>
                {
                    lock (_remoteRequestSync)
                    {
                        if (_remoteRequestsTimes.ContainsKey(remoteId))
                        {
                            var requestTime = _remoteRequestsTimes[remoteId];
                            return requestTime.Add(interval) <= DateTimeOffset.Now;
                        }
                        return true;
                    }
                })
                .ValueOr(true);
        }

        /// <summary>
        /// Eligible means found by local id and not sample, local-only or manual. Every other case
        /// yields None.
        /// </summary>
        private Option<PositionImportSyncItem> CreatePositionImportSyncItem(Guid localId)
        {
            return _realmFactory
                .WithRealm(realm =>
                {
                    Option<IPublication> publicationOption = _realmFactory.GetById<IPublication>(realm, localId)
                        .Where(x => !x.IsSample
                                    && !x.IsLocalOnly
                                    && !x.IsManual);

                    return publicationOption
                        .Map(publication => new PositionImportSyncItem(publication));
                });
        }

        private void CancelGetRemotePosition()
        {
            this.DebugInfo($"CancelGetRemotePosition");
            _getRemotePositionCancellationTokenSrc.MatchSome(x => x.Cancel());
            _getRemotePositionCancellationTokenSrc = Option.None<CancellationTokenSource>();
        }

        private void RetrieveCurrentRemotePosition(PositionImportSyncItem importSyncItem, Option<long> localPosition, CancellationTokenSource tokenSrc)
        {
            lock (_remoteRequestSync)
            {
                // The time is recorded when the fetch starts, not when it succeeds, so a fetch
                // that returns nothing still counts for throttling.
                _remoteRequestsTimes[importSyncItem.RemoteId] = DateTimeOffset.Now;
            }

            var remotePositionOperation = _positionSyncHandler.RetrieveCurrentRemotePosition(importSyncItem, tokenSrc);
            // A result is published only when the handler returns a position; otherwise
            // subscribers receive nothing.
            remotePositionOperation
            .ForEach(position =>
            {
                _remotePositionSubject
                .OnNext(new RemotePositionResult(importSyncItem, localPosition, position));
            });
        }

        /// <summary>
        /// forceSend bypasses only the duplicate check; auto-sync, network and eligibility still
        /// apply. The default send path also cancels this pair's pending delayed send.
        /// </summary>
        public async Task SendPosition(Guid localId, Guid ownerId, bool forceSend = false)
        {
            this.DebugInfo($"{nameof(SendPosition)} {nameof(localId)}={localId} {nameof(ownerId)}={ownerId} {nameof(forceSend)}={forceSend}");

            if (!IsAutoSyncEnabled() || !IsNetworkConnected())
            {
                return;
            }

            await CreatePositionExportSyncItem(localId)
                .MatchAsync(async (exportSyncItem) =>
                {
                    // Check and record share one lock, so two concurrent calls with the same
                    // position cannot both pass.
                    lock (_sentSyncLock)
                    {
                        if (_sentPositions.ContainsKey(localId))
                        {
                            var sentLastAccessPosition = _sentPositions[localId];
                            // ToNullable turns None into null, which never equals the stored long.
                            // For example, with 1200 stored and 1200 current and no force, the
                            // send is skipped; with 1500 current, 1500 is recorded and sent.
                            if (sentLastAccessPosition == exportSyncItem.LastAccessPosition.ToNullable()
                                && !forceSend)
                            {
                                this.DebugInfo(
                                    $"{nameof(SendPosition)} {nameof(exportSyncItem.LastAccessPosition)} {sentLastAccessPosition} was already sent");
                                return;
                            }
                        }

                        // The position is recorded before sending, so a call that arrives with the
                        // same position while this send is in flight is skipped as well.
                        _sentPositions[localId] = exportSyncItem.LastAccessPosition.ValueOr(-1);
                        var position = exportSyncItem.LastAccessPosition.ValueOr(-1);
                        this.DebugInfo($"{nameof(SendPosition)} sending position for remote id={exportSyncItem.RemoteId} value={position}");
                    }
                    // Awaited outside the lock, so the lock is never held across the send.
                    await SendPositionInternal(exportSyncItem, ownerId);
                }, () =>
                {
                    this.DebugInfo(
                        $"{nameof(SendPosition)} no valid publication for local id={localId}");
                });
        }

        /// <summary>
        /// Virtual so that derived classes can replace how the send runs. The default moves the
        /// blocking backend work onto the thread pool.
        /// </summary>
        protected virtual async Task SendPositionInternal(MetaExportSyncItem syncItem, Guid ownerId)
        {
            this.LogDebug($"{nameof(SendPositionInternal)} starting background task");
            await Task.Run(() => SendPositionToBackend(syncItem, ownerId));
            this.LogDebug($"{nameof(SendPositionInternal)} task has ended");
        }

        /// <summary>
        /// A pending send for the pair is cancelled first, even if auto-sync turns out to be off.
        /// Network state is not checked here; SendPosition checks it once the delay ends.
        /// </summary>
        public async Task SendPositionWithDelay(Guid localId, Guid ownerId, TimeSpan delay, bool repeat)
        {
            this.DebugInfo($"{nameof(SendPositionWithDelay)} {nameof(localId)}={localId} {nameof(ownerId)}={ownerId} {nameof(delay)}={delay} {nameof(repeat)}={repeat}");
            this.DebugInfo($"{nameof(SendPositionWithDelay)} - {nameof(CancelSendingPositionWithDelay)}");
            CancelSendingPositionWithDelay(localId, ownerId);

            if (!IsAutoSyncEnabled())
            {
                return;
            }

            await _realmFactory.WithRealm(realm => _realmFactory.GetById<IPublication>(realm, localId)
                .Where(x => !x.IsSample
                            && !x.IsLocalOnly
                            && !x.IsManual))
                .MatchAsync(async (book) =>
                    {
                        var delayRequestToken = RecreateDelayRequestToken(localId, ownerId);
                        // Cancellation during the wait makes Task.Delay throw
                        // TaskCanceledException, which leaves this method. The check below catches
                        // cancellation that arrives just after the wait.
                        await Task.Delay(delay, delayRequestToken.Token);
                        this.DebugInfo($"{nameof(SendPositionWithDelay)} for local={localId} after {delay} delay");
                        if (delayRequestToken.IsCancellationRequested)
                        {
                            this.DebugInfo($"{nameof(SendPositionWithDelay)} for local={localId} cancellation requested");
                            return;
                        }

                        // Not forced, so an unchanged position is not sent again. Through
                        // SendPositionToBackend, sending also cancels this pair's delay token.
                        await SendPosition(localId, ownerId);
                        if (repeat)
                        {
                            this.DebugInfo($"{nameof(SendPositionWithDelay)} repeating local={localId} delay={delay}");
                            // Not awaited: this call returns after one send while the next cycle
                            // runs in the background and replaces the token with its own.
                            Task.Run(async () => { await SendPositionWithDelay(localId, ownerId, delay, true); });
                        }
                    }, () =>
                    {
                        this.DebugInfo(
                            $"{nameof(SendPositionWithDelay)} no valid publication for local id={localId}");
                    }
                );
        }

        /// <summary>
        /// Keeps only the newest token per pair: an existing token that is not yet cancelled is
        /// cancelled and overwritten. Matching relies on DelayRequest comparing equal for the same
        /// ids.
        /// </summary>
        private CancellationTokenSource RecreateDelayRequestToken(Guid localId, Guid ownerId)
        {
            var request = new DelayRequest(localId, ownerId);
            var tokenSrc = new CancellationTokenSource();
            lock (_getSyncLock)
            {
                if (_tokens.ContainsKey(request))
                {
                    var oldTokenSrc = _tokens[request];
                    if (!oldTokenSrc.IsCancellationRequested)
                    {
                        oldTokenSrc.Cancel();
                    }
                }
                _tokens[request] = tokenSrc;
            }

            return tokenSrc;
        }

        /// <summary>
        /// Besides eligibility, this requires LastAccess and LastAccessPosition on the publication.
        /// Each rejection logs its reason and yields None.
        /// </summary>
        private Option<MetaExportSyncItem> CreatePositionExportSyncItem(Guid localId)
        {
            return
                _realmFactory.WithRealm(realm =>
                {
                    var publicationOption = _realmFactory
                        .GetById<IPublication>(realm, localId);
                    return publicationOption
                        .Match(publication =>
                        {
                            if (publication.IsSample)
                            {
                                this.DebugInfo($"{nameof(SendPosition)} item is sample");
                                return Option.None<MetaExportSyncItem>();
                            }

                            if (publication.IsManual)
                            {
                                this.DebugInfo($"{nameof(SendPosition)} item is manual");
                                return Option.None<MetaExportSyncItem>();
                            }

                            if (publication.IsLocalOnly)
                            {
                                this.DebugInfo($"{nameof(SendPosition)} item is local only");
                                return Option.None<MetaExportSyncItem>();
                            }

                            if (!publication.LastAccess.HasValue)
                            {
                                this.DebugInfo($"{nameof(SendPosition)} {nameof(publication.LastAccess)} is null");
                                return Option.None<MetaExportSyncItem>();
                            }

                            if (!publication.LastAccessPosition.HasValue)
                            {
                                this.DebugInfo($"{nameof(SendPosition)} {nameof(publication.LastAccessPosition)} is null");
                                return Option.None<MetaExportSyncItem>();
                            }

                            return new MetaExportSyncItem(publication)
                                .Some();
                        }, Option.None<MetaExportSyncItem>);
                });
        }

        /// <summary>
        /// Runs synchronously and blocks its thread until WaitForSendToEnd returns.
        /// </summary>
        private void SendPositionToBackend(MetaExportSyncItem syncItem, Guid ownerId)
        {
            this.DebugInfo($"{nameof(SendPositionToBackend)} - {nameof(CancelSendingPositionWithDelay)} localId={syncItem.LocalId}");
            CancelSendingPositionWithDelay(syncItem.LocalId, ownerId);
            this.DebugInfo($"{nameof(SendPositionToBackend)} - versionDocumentId={syncItem.RemoteId} sync position");
            _positionSyncHandler.SendMetaAndPosition(syncItem);
            this.DebugInfo($"{nameof(SendPositionToBackend)} - versionDocumentId={syncItem.RemoteId} waiting for sync to end");
            _positionSyncHandler.WaitForSendToEnd();
            this.DebugInfo($"{nameof(SendPositionToBackend)} - versionDocumentId={syncItem.RemoteId} sync to ended");
        }

        /// <summary>
        /// Cancels the token but leaves it in _tokens, where a later RecreateDelayRequestToken
        /// replaces it. With nothing pending, the call only logs.
        /// </summary>
        public void CancelSendingPositionWithDelay(Guid localId, Guid ownerId)
        {
            this.DebugInfo($"{nameof(CancelSendingPositionWithDelay)} {nameof(localId)}={localId} {nameof(ownerId)}={ownerId}");
            var request = new DelayRequest(localId, ownerId);
            this.DebugInfo($"{nameof(CancelSendingPositionWithDelay)} request={request}");
            lock (_getSyncLock)
            {
                if (_tokens.TryGetValue(request, out var tokenSrc))
                {
                    tokenSrc.Cancel();
                    this.DebugInfo($"{nameof(CancelSendingPositionWithDelay)} sending with delay cancel {nameof(localId)}={localId}");
                }
                else
                {
                    this.DebugInfo($"{nameof(CancelSendingPositionWithDelay)} nothing to cancel {nameof(localId)}={localId}");
                }
            }
        }
    }
}

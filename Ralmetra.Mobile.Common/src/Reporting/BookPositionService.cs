/*
 * Keeps a book's listening position in step with the server. GetRemotePosition fetches the server
 * position on a background task and pushes each result to RemotePositionStream. SendPosition
 * uploads the stored last-access position through the sync manager, and SendPositionWithDelay
 * schedules that upload after a wait, optionally repeating. Each public entry except
 * CancelSendingPositionWithDelay returns early when auto sync is off, the version record is
 * missing or it is a sample, and the immediate calls also need a network. Lock-guarded
 * dictionaries throttle remote fetches per document, drop uploads of an already-sent position and
 * track one pending delayed upload per version and owner.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings.Network;

namespace Ralmetra.Mobile.Common.Reporting
{
    public class BookPositionService : IBookPositionService
    {
        private readonly ISyncManager _syncManager;
        private readonly IVersionInfoRepository _repository;
        private readonly INetworkStateService _networkStateService;
        private readonly ILogService _logService;

        /// <summary>
        /// Pending delayed upload per DelayRequest key built from version id and owner id; the
        /// stored source is what CancelSendingPositionWithDelay and a newer SendPositionWithDelay
        /// cancel.
        /// </summary>
        private readonly Dictionary<DelayRequest, CancellationTokenSource> _tokens = new Dictionary<DelayRequest, CancellationTokenSource>();
        /// <summary>
        /// Last position uploaded per version id, read by SendPosition to skip repeats.
        /// </summary>
        private readonly Dictionary<long, long> _sentPositions = new Dictionary<long, long>();
        /// <summary>
        /// Time a remote fetch last started, per document id, read by the interval throttle in
        /// GetRemotePosition.
        /// </summary>
        private readonly Dictionary<long, DateTime> _remoteRequestsTimes = new Dictionary<long, DateTime>();
        private readonly object _remoteRequestSync = new object();

        private readonly ISubject<RemotePositionResult> _remotePositionSubject = new Subject<RemotePositionResult>();
        private readonly object _sentSyncLock = new object();
        private readonly object _getSyncLock = new object();
        /// <summary>
        /// Source for the latest remote fetch; replaced on each new fetch.
        /// </summary>
        private CancellationTokenSource _getRemotePositionCancellationTokenSrc;
        private readonly bool _logOn;

        protected string Tag => GetType().ToString();

        public BookPositionService(
            ISyncManager syncManager,
            IVersionInfoRepository repository,
            INetworkStateService networkStateService,
            ILogService logService)
        {
            _syncManager = syncManager;
            _repository = repository;
            _networkStateService = networkStateService;
            _logService = logService;
        }

        public IObservable<RemotePositionResult> RemotePositionStream => _remotePositionSubject.AsObservable();

        /// <summary>
        /// The sync manager received this source, so cancelling it signals any fetch still in
        /// flight to stop and lets a newer GetRemotePosition supersede it.
        /// </summary>
        private void CancelGetRemotePosition()
        {
            Log("CancelGetRemotePosition");
            _getRemotePositionCancellationTokenSrc?.Cancel();
            _getRemotePositionCancellationTokenSrc = null;
        }

        public async Task GetRemotePosition(long versionInfoId, long localPosition, TimeSpan? interval = null)
        {
            Log(string.Format("GetRemotePosition versionInfoId={0} localPosition={1}", versionInfoId, localPosition));
            if (!_syncManager.AutoSyncEnabled)
            {
                Log("GetRemotePosition auto sync is disabled");
                return;
            }
            _networkStateService.CheckNetworkState();
            if (!_networkStateService.IsNetworkAvailable)
            {
                Log("GetRemotePosition there is no active network connection");
                return;
            }
            var versionInfo = _repository.GetById(versionInfoId);
            if (versionInfo == null)
            {
                Log(string.Format("GetRemotePosition versionInfo is null for id {0}", versionInfoId));
                return;
            }
            if (versionInfo.IsSample)
            {
                Log("GetRemotePosition item is sample");
                return;
            }
            // Throttle per document: with a 30 s interval and a fetch started at t=0, a call at
            // t=20 sees 0+30 > 20 and returns; a call at t=31 goes ahead. Without an interval
            // there is no throttle.
            if (interval.HasValue)
            {
                lock (_remoteRequestSync)
                {
                    if (_remoteRequestsTimes.ContainsKey(versionInfo.DocumentId))
                    {
                        if (_remoteRequestsTimes[versionInfo.DocumentId].Add(interval.Value) > DateTime.Now)
                            return;
                    }
                }
            }
            CancelGetRemotePosition();
            // The local copy is handed to the task so it keeps its own source after a later call
            // replaces the field; if the source is cancelled before the task starts, StartNew
            // skips it and the await throws.
            var tokenSrc = _getRemotePositionCancellationTokenSrc = new CancellationTokenSource();
            await Task.Factory.StartNew(() => RetriveCurrentRemotePosition(versionInfo, localPosition, tokenSrc), tokenSrc.Token);
        }

        /// <summary>
        /// Stamps the start time first, so the throttle interval counts from when a fetch begins,
        /// then publishes one RemotePositionResult per position the sync manager yields, carrying
        /// the local position alongside for subscribers to compare.
        /// </summary>
        private void RetriveCurrentRemotePosition(IVersionInfo versionInfo, long localPosition, CancellationTokenSource tokenSrc)
        {
            lock (_remoteRequestSync)
            {
                _remoteRequestsTimes[versionInfo.DocumentId] = DateTime.Now;
            }
            _syncManager.RetriveCurrentRemotePosition(versionInfo, tokenSrc).ForEach(position =>
            {
                _remotePositionSubject.OnNext(new RemotePositionResult(versionInfo.Id, versionInfo.DocumentId, localPosition, position));
            });
        }

        public async Task SendPosition(long versionInfoId, Guid ownerId, bool forceSend = false)
        {
            Log(string.Format("SendPosition versionInfoId={0} forceSend={1}", versionInfoId, forceSend));
            if (!_syncManager.AutoSyncEnabled)
            {
                Log("SendPosition auto sync is disabled");
                return;
            }
            _networkStateService.CheckNetworkState();
            if (!_networkStateService.IsNetworkAvailable)
            {
                Log("SendPosition there is no active network connection");
                return;
            }
            var versionInfo = _repository.GetById(versionInfoId);
            if (versionInfo == null)
            {
                Log(string.Format("SendPosition versionInfo is null for id {0}", versionInfoId));
                return;
            }
            if (versionInfo.IsSample)
            {
                Log("SendPosition item is sample");
                return;
            }
            if (!versionInfo.LastAccess.HasValue)
            {
                Log("SendPosition LastAccess is null");
                return;
            }
            if (!versionInfo.LastAccessPosition.HasValue)
            {
                Log("SendPosition LastAccessPosition is null");
                return;
            }
            // Duplicate check: if 1200 was last sent and LastAccessPosition is still 1200, the
            // call returns unless forceSend is set; a changed position or a first send proceeds.
            lock (_sentSyncLock)
            {
                if (_sentPositions.ContainsKey(versionInfoId) && _sentPositions[versionInfoId] == versionInfo.LastAccessPosition && !forceSend)
                {
                    Log(string.Format("SendPosition LastAccessPosition {0} was already sent", versionInfo.LastAccessPosition));
                    return;
                }
                // Recorded before the upload runs, so a second call for the same position while
                // the first is still in progress is also dropped.
                _sentPositions[versionInfoId] = versionInfo.LastAccessPosition.Value;
                Log($"SendPosition sending position for version:{versionInfo.DocumentId} value:{versionInfo.LastAccessPosition.Value}");
            }
            await Task.Factory.StartNew(() => SendPositionToBackend(versionInfo, ownerId));
        }

        /// <summary>
        /// Cancels any pending delayed upload for the same version and owner, since this upload
        /// covers it. It then syncs the record and blocks the worker thread until the sync manager
        /// reports the sync has ended.
        /// </summary>
        private void SendPositionToBackend(IVersionInfo versionInfo, Guid ownerId)
        {
            Log(string.Format("SendPositionToBackend - CancelSendingPositionWithDelay versionInfoId={0} ", versionInfo.Id));
            CancelSendingPositionWithDelay(versionInfo.Id, ownerId);
            Log(string.Format("SendPositionToBackend - versionDocumentId={0} sync position ", versionInfo.DocumentId));
            _syncManager.SyncVersionInfo(versionInfo);
            Log(string.Format("SendPositionToBackend - versionDocumentId={0} waiting for sync to end ", versionInfo.DocumentId));
            _syncManager.WaitForSyncEnd();
            Log(string.Format("SendPositionToBackend - versionDocumentId={0} sync to ended ", versionInfo.DocumentId));
        }

        public async Task SendPositionWithDelay(long versionInfoId, Guid ownerId, TimeSpan delay, bool repeat)
        {
            Log(string.Format("SendPositionWithDelay versionInfoId={0} delay={1} repeat={2}", versionInfoId, delay, repeat));
            Log(string.Format("SendPositionWithDelay - CancelSendingPositionWithDelay versionInfoId={0} ", versionInfoId));
            // Clears any earlier schedule for this pair before the guards run, so a call that then
            // returns early leaves nothing pending.
            CancelSendingPositionWithDelay(versionInfoId, ownerId);
            var token = new DelayRequest(versionInfoId, ownerId);
            if (!_syncManager.AutoSyncEnabled)
            {
                Log("SendPositionWithDelay auto sync is disabled");
                return;
            }
            var versionInfo = _repository.GetById(versionInfoId);
            if (versionInfo == null)
            {
                Log(string.Format("SendPositionWithDelay versionInfo is null for id {0}", versionInfoId));
                return;
            }
            if (versionInfo.IsSample)
            {
                Log("SendPositionWithDelay item is sample");
                return;
            }
            var tokenSrc = new CancellationTokenSource();
            // Swaps in the new source under the lock; cancelling the old one makes its Task.Delay
            // end by throwing.
            lock (_getSyncLock)
            {
                if (_tokens.ContainsKey(token))
                {
                    var oldTokenSrc = _tokens[token];
                    if (!oldTokenSrc.IsCancellationRequested)
                    {
                        oldTokenSrc.Cancel();
                    }
                }
                _tokens[token] = tokenSrc;
            }
            // Task.Delay throws when the token is cancelled during the wait, so the check below
            // only catches a cancel that arrives after the delay has elapsed.
            await Task.Delay(delay, tokenSrc.Token);
            Log(string.Format("SendPositionWithDelay for versionInfoId={0} after {1} delay", versionInfoId, delay));
            if (tokenSrc.IsCancellationRequested)
            {
                Log(string.Format("SendPositionWithDelay for versionInfoId={0} cancellation requested", versionInfoId));
                return;
            }
            // SendPosition repeats its own network, LastAccess and duplicate checks, so an
            // unchanged position is not resent on each repeat.
            await SendPosition(versionInfo.Id, ownerId);
            if (repeat)
            {
                Log(string.Format("SendPositionWithDelay repeating versionInfoId={0} delay={1}", versionInfoId, delay));
                // The next round starts as a separate task that is not awaited, so this call
                // completes after one send; that round registers a fresh token for the pair, so a
                // later cancel stops the chain.
                Task.Factory.StartNew(async () => await SendPositionWithDelay(versionInfoId, ownerId, delay, repeat));
            }
        }

        /// <summary>
        /// Only signals the stored source; the entry stays in the dictionary until a later
        /// SendPositionWithDelay for the same pair overwrites it.
        /// </summary>
        public void CancelSendingPositionWithDelay(long versionInfoId, Guid ownerId)
        {
            Log(string.Format("CancelSendingPositionWithDelay versionInfoId={0}", versionInfoId));
            var request = new DelayRequest(versionInfoId, ownerId);
            Log(string.Format("CancelSendingPositionWithDelay request={0}", request));
            lock (_getSyncLock)
            {
                CancellationTokenSource tokenSrc;
                if (_tokens.TryGetValue(request, out tokenSrc))
                {
                    tokenSrc.Cancel();
                    Log(string.Format("CancelSendingPositionWithDelay sending with delay canel versionInfoId={0}", versionInfoId));
                }
                else
                {
                    Log(string.Format("CancelSendingPositionWithDelay nothing to cancel versionInfoId={0}", versionInfoId));
                }
            }
        }

        private void Log(string message)
        {
            if(_logOn)
                _logService.Debug(Tag, $" taskId{Task.CurrentId} {message}");
        }
    }
}

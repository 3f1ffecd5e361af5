using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// Works the queue on one background task while started: for each item it asks the subclass
    /// for a stream receiver, opens the stream, hands every chunk read to OnStreamChunkRead and
    /// reports progress in percent of ContentLength, then finished, error or cancelled. The item
    /// leaves the queue before that last callback, so the callback may enqueue it again.
    /// </summary>
    public abstract class BaseFileDownloadManager<T> : IDownloadManager<T> where T : IFileDownloadItem
    {
        private const int ChunkSize = 64 * 1024;

        private readonly IQueueManager<T> _queueManager;
        private readonly object _sync = new object();
        private readonly SemaphoreSlim _itemAdded = new SemaphoreSlim(0);
        private readonly ManualResetEventSlim _empty = new ManualResetEventSlim(true);
        private CancellationTokenSource _stopSource;
        private CancellationTokenSource _currentSource;
        private T _current;
        private bool _hasCurrent;
        private bool _busy;

        protected BaseFileDownloadManager(IQueueManager<T> queueManager)
        {
            _queueManager = queueManager ?? throw new ArgumentNullException(nameof(queueManager));
        }

        public bool IsStarted
        {
            get { lock (_sync) return _stopSource != null; }
        }

        /// <summary>
        /// The item being downloaded, default when none.
        /// </summary>
        public T CurrentItem
        {
            get { lock (_sync) return _hasCurrent ? _current : default; }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_stopSource != null)
                {
                    return;
                }

                _stopSource = new CancellationTokenSource();
                var stopToken = _stopSource.Token;
                Task.Run(() => RunAsync(stopToken));
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_stopSource == null)
                {
                    return;
                }

                _stopSource.Cancel();
                _stopSource = null;
                if (_hasCurrent)
                {
                    _hasCurrent = false;
                    _currentSource.Cancel();
                }
            }
        }

        public virtual bool Enqueue(T downloadItem)
        {
            bool added;
            lock (_sync)
            {
                added = !(_hasCurrent && Equals(_current, downloadItem)) && _queueManager.Enqueue(downloadItem);
                UpdateEmptyState();
            }

            if (added)
            {
                _itemAdded.Release();
            }

            return added;
        }

        public void EnqueueOnTop(T downloadItem)
        {
            lock (_sync)
            {
                _queueManager.EnqueueOnTop(downloadItem);
                UpdateEmptyState();
            }

            _itemAdded.Release();
        }

        public IEnumerable<T> GetQueue()
        {
            lock (_sync)
            {
                var waiting = _queueManager.Items;
                return _hasCurrent ? new[] { _current }.Concat(waiting).ToList() : waiting.ToList();
            }
        }

        public bool HasItemInQueue(T downloadItem) => GetQueue().Contains(downloadItem);

        public void RemoveFromQueue(T downloadItem)
        {
            bool removedWaiting = false;
            lock (_sync)
            {
                if (_hasCurrent && Equals(_current, downloadItem))
                {
                    _hasCurrent = false;
                    _currentSource.Cancel();
                }
                else
                {
                    removedWaiting = _queueManager.Remove(downloadItem);
                }

                UpdateEmptyState();
            }

            if (removedWaiting)
            {
                Notify(() => OnQueueItemRemoved(new DownloadManagerQueueItemRemovedEventArgs<T>(downloadItem)));
            }
        }

        public void RemoveAllFromQueue(IEnumerable<T> downloadItems)
        {
            foreach (var downloadItem in downloadItems.ToList())
            {
                RemoveFromQueue(downloadItem);
            }
        }

        public void ClearQueue()
        {
            IReadOnlyList<T> waiting;
            lock (_sync)
            {
                waiting = _queueManager.Items;
                _queueManager.Clear();
                if (_hasCurrent)
                {
                    _hasCurrent = false;
                    _currentSource.Cancel();
                }

                UpdateEmptyState();
            }

            foreach (var item in waiting)
            {
                Notify(() => OnQueueItemRemoved(new DownloadManagerQueueItemRemovedEventArgs<T>(item)));
            }
        }

        public void WaitForEmptyQueue() => _empty.Wait();

        protected abstract IDownloadStreamReceiver<T> OnDownloadStreamRequested(T downloadItem);

        /// <summary>
        /// The chunk is only valid during the call; a throw fails the download.
        /// </summary>
        public abstract Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e);

        protected abstract void OnItemDownloadStarted(DownloadManagerItemEventArgs<T> e);

        protected abstract void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e);

        protected abstract void OnItemDownloadFinished(DownloadManagerItemEventArgs<T> e);

        protected abstract void OnItemDownloadError(DownloadManagerItemErrorEventArgs<T> e);

        protected abstract void OnItemDownloadCancelled(DownloadManagerItemEventArgs<T> e);

        protected virtual void OnItemDownloadProgress(DownloadManagerItemProgressEventArgs<T> e)
        {
        }

        protected virtual void OnQueueItemRemoved(DownloadManagerQueueItemRemovedEventArgs<T> e)
        {
        }

        /// <summary>
        /// Called when the last queued item is done and nothing waits.
        /// </summary>
        protected virtual void OnQueueEmpty()
        {
        }

        private async Task RunAsync(CancellationToken stopToken)
        {
            var downloadedSinceEmpty = false;
            while (!stopToken.IsCancellationRequested)
            {
                T item;
                CancellationTokenSource itemSource = null;
                lock (_sync)
                {
                    if (stopToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_queueManager.TryDequeue(out item))
                    {
                        _current = item;
                        _hasCurrent = true;
                        _busy = true;
                        _currentSource = itemSource = new CancellationTokenSource();
                    }
                }

                if (itemSource == null)
                {
                    if (downloadedSinceEmpty)
                    {
                        downloadedSinceEmpty = false;
                        Notify(OnQueueEmpty);
                    }

                    try
                    {
                        await _itemAdded.WaitAsync(stopToken);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    continue;
                }

                await DownloadAsync(item, itemSource.Token);
                downloadedSinceEmpty = true;
                lock (_sync)
                {
                    _busy = false;
                    UpdateEmptyState();
                }
            }
        }

        private async Task DownloadAsync(T item, CancellationToken token)
        {
            Exception error = null;
            try
            {
                OnItemDownloadStarted(new DownloadManagerItemEventArgs<T>(item));
                token.ThrowIfCancellationRequested();

                var receiver = OnDownloadStreamRequested(item);
                using (var stream = await receiver.ReceiveStream(item)
                                    ?? throw new IOException($"No stream received for {item.SourceUri}"))
                {
                    token.ThrowIfCancellationRequested();
                    var offset = receiver.StartOffset ?? 0;
                    var length = receiver.ContentLength;
                    OnStreamReceived(new FileDownloadManagerItemStreamReceivedEventArgs(item, offset, length));

                    var buffer = new byte[ChunkSize];
                    int? lastProgress = -1;
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await OnStreamChunkRead(new FileDownloadManagerItemChunkReadEventArgs(item, buffer, read, offset));
                        offset += read;

                        int? progress = length > 0 ? (int)Math.Min(100, offset * 100 / length.Value) : null;
                        if (progress != lastProgress)
                        {
                            lastProgress = progress;
                            OnItemDownloadProgress(new DownloadManagerItemProgressEventArgs<T>(item, progress));
                        }
                    }
                }

                token.ThrowIfCancellationRequested();
            }
            catch (Exception ex)
            {
                error = ex;
            }

            lock (_sync)
            {
                _hasCurrent = false;
            }

            if (token.IsCancellationRequested)
            {
                Notify(() => OnItemDownloadCancelled(new DownloadManagerItemEventArgs<T>(item)));
            }
            else if (error != null)
            {
                Notify(() => OnItemDownloadError(new DownloadManagerItemErrorEventArgs<T>(item, error)));
            }
            else
            {
                Notify(() => OnItemDownloadFinished(new DownloadManagerItemEventArgs<T>(item)));
            }
        }

        /// <summary>
        /// A throwing callback must not end the worker.
        /// </summary>
        private static void Notify(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Download manager callback failed: {ex}");
            }
        }

        private void UpdateEmptyState()
        {
            if (!_busy && !_hasCurrent && _queueManager.Items.Count == 0)
            {
                _empty.Set();
            }
            else
            {
                _empty.Reset();
            }
        }
    }
}

using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Kindle.Sync
{
    /// <summary>
    /// The Kindle requests (syncs or transfers) the app has asked for and not yet seen finish;
    /// work is in progress while any is left.
    /// </summary>
    internal sealed class PendingKindleRequests
    {
        private readonly object _sync = new object();
        private readonly HashSet<Guid> _pending = new HashSet<Guid>();
        private readonly BehaviorSubject<bool> _inProgress = new BehaviorSubject<bool>(false);

        public IObservable<bool> InProgressStream => _inProgress.AsObservable();

        public void Started(Guid requestId)
        {
            lock (_sync)
            {
                _pending.Add(requestId);
            }

            _inProgress.OnNext(true);
        }

        /// <summary>
        /// False when the request was not one of these (another part's request).
        /// </summary>
        public bool Finished(Guid requestId)
        {
            bool anyLeft;
            lock (_sync)
            {
                if (!_pending.Remove(requestId))
                {
                    return false;
                }

                anyLeft = _pending.Count > 0;
            }

            _inProgress.OnNext(anyLeft);
            return true;
        }
    }
}

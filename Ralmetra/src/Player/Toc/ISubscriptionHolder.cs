/*
 * Keeps CompositeDisposable groups under Guid keys, which can be cleared one key at a time or all
 * together.
 */
using System.Reactive.Disposables;

namespace Ralmetra.Player.Toc
{
    public interface ISubscriptionHolder
    {
        void Clear();
        void Clear(Guid key);
        void AddSubscriptions(Guid key, CompositeDisposable disposables);
    }
}

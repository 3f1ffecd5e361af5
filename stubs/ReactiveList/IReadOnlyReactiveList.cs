// Stand-in for ReactiveUI's IReadOnlyReactiveList<T> (removed from ReactiveUI after version 8; the served 20.1.1 lacks it):
// a read-only list whose Changed stream tells each change of its items.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ReactiveUI
{
    public interface IReadOnlyReactiveList<out T> : IReadOnlyList<T>
    {
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }
    }
}

// Stand-in for ReactiveUI's ReactiveList<T> (removed from ReactiveUI after version 8; the served 20.1.1 lacks it):
// an observable collection whose Changed stream gives each collection change; AddRange tells one reset.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ReactiveUI
{
    public class ReactiveList<T> : ObservableCollection<T>, IReadOnlyReactiveList<T>
    {
        private bool _suppress;

        public IObservable<NotifyCollectionChangedEventArgs> Changed => new ChangedStream(this);

        public void AddRange(IEnumerable<T> items)
        {
            _suppress = true;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                _suppress = false;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppress)
            {
                base.OnCollectionChanged(e);
            }
        }

        private sealed class ChangedStream : IObservable<NotifyCollectionChangedEventArgs>
        {
            private readonly ReactiveList<T> _list;

            public ChangedStream(ReactiveList<T> list) => _list = list;

            public IDisposable Subscribe(IObserver<NotifyCollectionChangedEventArgs> observer)
            {
                NotifyCollectionChangedEventHandler handler = (_, e) => observer.OnNext(e);
                _list.CollectionChanged += handler;
                return new Unsubscriber(() => _list.CollectionChanged -= handler);
            }
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action _dispose;

            public Unsubscriber(Action dispose) => _dispose = dispose;

            public void Dispose()
            {
                _dispose?.Invoke();
                _dispose = null;
            }
        }
    }
}

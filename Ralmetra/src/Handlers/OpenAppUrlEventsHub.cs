using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// Carries the app URLs that opened the app (a push message's in-app link) to whoever handles
    /// them. A URL published while nobody listens is kept and goes to the first later subscriber
    /// only, so each link is handled once; subscribers present at publication all receive it.
    /// </summary>
    public class OpenAppUrlEventsHub
    {
        public static OpenAppUrlEventsHub Hub { get; } = new OpenAppUrlEventsHub();

        private readonly object _sync = new object();
        private readonly List<IObserver<string>> _observers = new List<IObserver<string>>();
        private readonly Queue<string> _pending = new Queue<string>();

        public void Publish(string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));

            IObserver<string>[] observers;
            lock (_sync)
            {
                if (_observers.Count == 0)
                {
                    _pending.Enqueue(url);
                    return;
                }

                observers = _observers.ToArray();
            }

            foreach (var observer in observers)
            {
                observer.OnNext(url);
            }
        }

        public IObservable<string> EventsStream() => Observable.Create<string>(observer =>
        {
            string[] pending;
            lock (_sync)
            {
                pending = _pending.ToArray();
                _pending.Clear();
                _observers.Add(observer);
            }

            foreach (var url in pending)
            {
                observer.OnNext(url);
            }

            return Disposable.Create(() =>
            {
                lock (_sync)
                {
                    _observers.Remove(observer);
                }
            });
        });
    }
}

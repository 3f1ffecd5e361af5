using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// Handles each T published on the EventsHub, on the scheduler of the given kind, from its
    /// creation until it is disposed.
    /// </summary>
    public abstract class EventsHubHandler<T> : IHandleEvent<T>, IDisposable
    {
        private readonly IDisposable _subscription;

        protected EventsHubHandler(SchedulerKind schedulerKind)
        {
            var events = EventsHub.EventsStream<T>();
            _subscription = (schedulerKind switch
            {
                SchedulerKind.TaskPool => events.ObserveOnTask(),
                SchedulerKind.UiScheduler => events.ObserveOnUI(),
                _ => events.ObserveOn(schedulerKind.ToScheduler(ScheduleProvider.Instance)),
            }).Subscribe(Handle);
        }

        protected abstract void Handle(T @event);

        public void Dispose() => _subscription.Dispose();
    }
}

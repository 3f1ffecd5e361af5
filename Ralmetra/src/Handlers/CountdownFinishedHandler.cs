using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using static Ralmetra.Events.Player.SleepModeEvents;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// The sleep timer ran out: playback stops and its position is cleared.
    /// </summary>
    public class CountdownFinishedHandler : EventsHubHandler<CountdownFinished>
    {
        private readonly IContainer _container;

        public CountdownFinishedHandler(IContainer container)
            : base(container == null ? throw new ArgumentNullException(nameof(container)) : SchedulerKind.UiScheduler)
        {
            _container = container;
        }

        protected override void Handle(CountdownFinished @event)
        {
            _container.Resolve<IRalmetraPlaybackService>().StopAndClearPosition();
        }
    }
}

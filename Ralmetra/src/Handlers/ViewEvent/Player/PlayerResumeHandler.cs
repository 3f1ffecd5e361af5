using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers.ViewEvent.Player
{
    /// <summary>
    /// The player came back on screen: a publication that was listened through meanwhile (marked
    /// read while the player was away, see AudioEndedHandler) gets its rating asked for now
    /// (PublicationRatingPrompt).
    /// </summary>
    public class PlayerResumeHandler : EventsHubHandler<PlayerViewEvents.PlayerResume>
    {
        private readonly IContainer _container;

        public PlayerResumeHandler(IContainer container)
            : base(container == null ? throw new ArgumentNullException(nameof(container)) : SchedulerKind.UiScheduler)
        {
            _container = container;
        }

        protected override void Handle(PlayerViewEvents.PlayerResume @event)
        {
            var isRead = _container.Resolve<IRealmFactory>().UseRepository<IPublicationRepository, bool>(repository =>
                repository.GetPublicationById(@event.PublicationId).Exists(publication => publication.EndDate.HasValue));
            if (isRead)
            {
                PublicationRatingPrompt.ShowIfAllowed(_container, @event.PublicationId);
            }
        }
    }
}

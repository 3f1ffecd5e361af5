using System;
using Optional;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Publication;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// An audiobook was played to its end (AudioEnded names the publication and its audiobook by
    /// their remote ids): the audiobook is marked as read, and while the player is on screen the
    /// publication's rating is asked for (PublicationRatingPrompt). An audiobook that is not on the
    /// device is left alone.
    /// </summary>
    public class AudioEndedHandler : EventsHubHandler<AudioPositionEvents.AudioEnded>
    {
        private readonly IContainer _container;

        public AudioEndedHandler(IContainer container)
            : base(container == null ? throw new ArgumentNullException(nameof(container)) : SchedulerKind.UiScheduler)
        {
            _container = container;
        }

        protected override void Handle(AudioPositionEvents.AudioEnded @event)
        {
            var ids = _container.Resolve<IRealmFactory>().UseRepository<IPublicationRepository, Option<(Guid Audiobook, Guid Publication)>>(repository =>
                repository.GetAudiobookByRemoteId(@event.AudiobookRemoteId).Map(audiobook => (audiobook.LocalId,
                    repository.GetPublicationByRemoteId(@event.PublicationRemoteId).Map(publication => publication.LocalId).ValueOr(audiobook.LocalId))));

            ids.MatchSome(found =>
            {
                _container.Resolve<IPublicationMetaService>().MarkAsRead(found.Audiobook);
                if (_container.Resolve<INativeNavigationService>().IsPlayerVisible())
                {
                    PublicationRatingPrompt.ShowIfAllowed(_container, found.Publication);
                }
            });
        }
    }
}

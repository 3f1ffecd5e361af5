using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Optional;
using Optional.Collections;

namespace Ralmetra.Player
{
    /// <summary>
    /// A voice or car search ("play ... by ..."): the first publication ready to play whose title
    /// and author hold what was asked for. A free query matches the title or the author; the focus
    /// (what kind of item was asked for) does not narrow it.
    /// </summary>
    public class PlaybackSearchService : IPlaybackSearchService
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IPublicationAvailabilityService _publicationAvailabilityService;

        public PlaybackSearchService(IRealmFactory realmFactory, IPublicationAvailabilityService publicationAvailabilityService)
        {
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
            _publicationAvailabilityService = publicationAvailabilityService ?? throw new ArgumentNullException(nameof(publicationAvailabilityService));
        }

        public Option<Guid> SearchForReadyToPlayPublication(Option<string> query, Option<string> focused, Option<string> title, Option<string> author)
        {
            query = query.Filter(q => !string.IsNullOrWhiteSpace(q));
            title = title.Filter(t => !string.IsNullOrWhiteSpace(t));
            author = author.Filter(a => !string.IsNullOrWhiteSpace(a));
            if (!query.HasValue && !title.HasValue && !author.HasValue)
            {
                return Option.None<Guid>();
            }
            return _realmFactory.UseRepository<IPublicationRepository, Option<Guid>>(repository =>
                _publicationAvailabilityService.AvailablePublicationsForPlayback(repository)
                    .FirstOrNone(publication =>
                        Matches(title, t => Holds(publication.Title, t))
                        && Matches(author, a => Holds(publication.Author, a))
                        && Matches(query, q => Holds(publication.Title, q) || Holds(publication.Author, q)))
                    .Map(publication => publication.LocalId));
        }

        /// <summary>A field not asked for matches every publication.</summary>
        private static bool Matches(Option<string> asked, Func<string, bool> holds) => asked.Match(holds, () => true);

        private static bool Holds(string text, string part) =>
            text != null && text.Contains(part.Trim(), StringComparison.CurrentCultureIgnoreCase);
    }
}

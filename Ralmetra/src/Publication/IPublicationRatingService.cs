/*
 * Updates a publication's integer rating and checks whether it can be rated or was rated. WasRated
 * accepts an optional id.
 */
using Optional;

namespace Ralmetra.Publication
{
    public interface IPublicationRatingService
    {
        void UpdateRating(Guid publicationId, int rating);

        bool CanBeRated(Guid publicationId);
        bool WasRated(Option<Guid> publicationOptionId);
    }
}

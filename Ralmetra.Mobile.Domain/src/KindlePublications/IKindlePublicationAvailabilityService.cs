/*
 * Returns the Kindle publications from the given repository that are available under the active
 * shelf filter flags, as a sequence.
 */
using System.Collections.Generic;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.Domain.KindlePublications
{
    public interface IKindlePublicationAvailabilityService
    {
        IEnumerable<IKindlePublication> AvailablePublications(IKindlePublicationRepository repository, KindleShelfFilterKind activeFilters);
    }
}

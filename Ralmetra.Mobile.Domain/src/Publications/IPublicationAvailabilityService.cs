/*
 * Queries the publications that are available, read from a repository or taken from a given
 * sequence. It can also apply shelf filters and a sort order, list recently read items or recent
 * items with audio, or list items for playback.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface IPublicationAvailabilityService
    {
        /// <summary>
        /// Cap of 12 used by both recently-used queries when the caller gives no count.
        /// </summary>
        const int MaxPublicationsDefault = 12;
        IEnumerable<IPublication> AvailablePublications(IPublicationRepository repository);
        IEnumerable<IPublication> AvailablePublications(
            IPublicationRepository repository,
            ShelfFilterKind activeFilters,
            ShelfSortOrder sortOrder);
        IEnumerable<IPublication> AvailablePublications(IEnumerable<IPublication> publications, bool orderByDownloadDate = true);
        IEnumerable<IPublication> AvailableRecentlyRead(IPublicationRepository repository, int maxCount = MaxPublicationsDefault);
        IEnumerable<IPublication> RecentlyUsedWithAudioContent(IPublicationRepository repository, int maxCount = MaxPublicationsDefault);
        IEnumerable<IPublication> AvailablePublicationsForPlayback(IPublicationRepository repository);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Domain.Publications
{
    /// <summary>
    /// Decides which titles the app shows: every ebook; an audiobook only on its own (the audio half
    /// of a synchrobook is shown through its ebook) and only where the platform does not hide
    /// audiobooks.
    /// </summary>
    public class PublicationAvailabilityService : IPublicationAvailabilityService
    {
        private readonly IPlatformInfo _platformInfo;

        public PublicationAvailabilityService(IPlatformInfo platformInfo)
        {
            _platformInfo = platformInfo ?? throw new ArgumentNullException(nameof(platformInfo));
        }

        public IEnumerable<IPublication> AvailablePublications(IPublicationRepository repository) =>
            AvailablePublications(repository.GetAllShelvePublications());

        /// <summary>
        /// Read and Unread narrow the list only when one of them is set alone (read: an end date
        /// is stored); OnlyDownloaded keeps titles with downloaded content.
        /// </summary>
        public IEnumerable<IPublication> AvailablePublications(IPublicationRepository repository, ShelfFilterKind activeFilters,
            ShelfSortOrder sortOrder)
        {
            var read = activeFilters.HasFlag(ShelfFilterKind.Read);
            var filtered = AvailablePublications(repository.GetAllShelvePublications(), false)
                .Where(p => read == activeFilters.HasFlag(ShelfFilterKind.Unread) || read == p.EndDate.HasValue)
                .Where(p => !activeFilters.HasFlag(ShelfFilterKind.OnlyDownloaded) || p.HasAnyDownloadedContent());
            return Sort(filtered, sortOrder);
        }

        public IEnumerable<IPublication> AvailablePublications(IEnumerable<IPublication> publications, bool orderByDownloadDate = true)
        {
            var hideAudiobooks = _platformInfo.HideAudiobooks;
            var available = publications.Where(p => p.IsEbook || (p.IsAudio && !IsAudioHalfOfSynchrobook(p) && !hideAudiobooks));
            return orderByDownloadDate ? available.OrderByDescending(p => p.FirstDownloadDate) : available;
        }

        /// <summary>
        /// The recently used titles once each, an audiobook with a linked ebook given as that
        /// ebook.
        /// </summary>
        public IEnumerable<IPublication> AvailableRecentlyRead(IPublicationRepository repository, int maxCount = IPublicationAvailabilityService.MaxPublicationsDefault)
        {
            if (repository == null) throw new ArgumentNullException(nameof(repository));
            if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));

            var hideAudiobooks = _platformInfo.HideAudiobooks;
            return repository.GetAllDownloadedAndAccessedPublications()
                .Select(p => p.IsAudio ? ((IAudiobook)p).LinkedEbook.Map(ebook => (IPublication)ebook).ValueOr(p) : p)
                .Where(p => p.IsEbook || !hideAudiobooks)
                .Distinct()
                .Take(maxCount);
        }

        public IEnumerable<IPublication> RecentlyUsedWithAudioContent(IPublicationRepository repository, int maxCount = IPublicationAvailabilityService.MaxPublicationsDefault)
        {
            if (repository == null) throw new ArgumentNullException(nameof(repository));
            if (maxCount < 0) throw new ArgumentOutOfRangeException(nameof(maxCount));

            return AvailablePublications(repository.GetAllDownloadedAndAccessedPublications(), false)
                .Where(p => p.HasAudioContent || p.IsAudio)
                .Distinct()
                .Take(maxCount);
        }

        public IEnumerable<IPublication> AvailablePublicationsForPlayback(IPublicationRepository repository) =>
            AvailablePublications(repository).Where(p => p.HasAudioContentDownloaded);

        private static bool IsAudioHalfOfSynchrobook(IPublication publication) =>
            publication.HasEbookContent || ((IAudiobook)publication).LinkedEbook.HasValue;

        private static IEnumerable<IPublication> Sort(IEnumerable<IPublication> publications, ShelfSortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case ShelfSortOrder.LastUpdate:
                    return publications.OrderByDescending(p => p.LastAccess.Map(access => access > p.DownloadDate ? access : p.DownloadDate).ValueOr(p.DownloadDate));
                case ShelfSortOrder.ByLastReadDateDsc:
                    // Opened titles first, newest first; the others by when they came.
                    return publications.OrderByDescending(p => p.LastAccess.HasValue)
                        .ThenByDescending(p => p.LastAccess.ValueOr(DateTimeOffset.MinValue))
                        .ThenByDescending(p => p.FirstDownloadDate);
                case ShelfSortOrder.OldestFirst:
                    return publications.OrderBy(p => p.FirstDownloadDate);
                case ShelfSortOrder.ByDownloadDate:
                    return publications.OrderByDescending(p => p.DownloadDate);
                case ShelfSortOrder.ByPurchaseDate:
                    return publications.OrderByDescending(p => p.FirstDownloadDate);
                case ShelfSortOrder.ByAuthor:
                    return publications.OrderBy(p => LastWord(p.Author), StringComparer.CurrentCultureIgnoreCase)
                        .ThenBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase);
                case ShelfSortOrder.ByTitle:
                    return publications.OrderBy(p => p.Title, StringComparer.CurrentCultureIgnoreCase)
                        .ThenBy(p => LastWord(p.Author), StringComparer.CurrentCultureIgnoreCase);
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortOrder), sortOrder, null);
            }
        }

        /// <summary>
        /// Authors are ordered by their last word (the surname).
        /// </summary>
        private static string LastWord(string author) =>
            (author ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty;
    }
}

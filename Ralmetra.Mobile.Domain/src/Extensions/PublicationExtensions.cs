/*
 * Helpers that treat a synchrobook's linked ebook and audiobook as one unit when checking download
 * state and last access. LatestLastAccess compares the publication's own access time with its
 * linked part's, which SynchrobookPartLastAccess reads by casting to IAudiobook or IEbook
 * according to IsEbook.
 */
using System;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Linq;

namespace Ralmetra.Mobile.Domain.Extensions
{
    public static class PublicationExtensions
    {
        public static bool IsAnyPartOfSynchrobookDownloaded(this IPublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // For a synchrobook, downloaded ebook content counts, while downloaded audio counts
            // only when the publication is not text-to-speech.
            if (publication.IsSynchrobook)
            {
                return publication.HasEbookContentDownloaded
                    || (!publication.IsTts && publication.HasAudioContentDownloaded);
            }

            return publication.HasAnyDownloadedContent();
        }

        public static Option<DateTimeOffset> LatestLastAccess(this IPublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (!publication.IsSynchrobook)
            {
                return publication.LastAccess;
            }

            // When the publication has its own time, the linked part's time replaces it only if
            // strictly later; when it has none, the linked part's time is used alone. Example: own
            // time T and linked time T plus one hour gives the linked time; a linked time one hour
            // before T gives T.
            return publication.LastAccess.Match(
                lastAccess => SynchrobookPartLastAccess(publication)
                    .Where(
                        linkedPartLastAccess => linkedPartLastAccess > lastAccess
                    )
                    .Else(() => Option.Some(lastAccess)),
                () => SynchrobookPartLastAccess(publication)
            );
        }

        private static Option<DateTimeOffset> SynchrobookPartLastAccess(
            IPublication publication
        )
        {
            // Any publication that is not an ebook is cast to IAudiobook, and the cast throws
            // InvalidCastException if it does not implement that interface.
            if (!publication.IsEbook)
            {
                return ((IAudiobook)publication).LinkedEbook
                    .FlatMap(
                        e => e.LastAccess
                    );
            }

            return ((IEbook)publication).LinkedAudiobook
                .FlatMap(
                    a => a.LastAccess
                );
        }
    }
}

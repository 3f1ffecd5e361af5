/*
 * Extension methods that change a publication's state inside publication.Write: trashing, marking
 * as read or unread, and flagging for removal. Also helpers that pair an ebook with its audiobook
 * and read the library-unlimited flag. Read and unread changes are mirrored onto the linked ebook
 * or audiobook of a synchrobook, so both halves end up with the same end date. MarkAsRead also
 * publishes a read event and an analytics event once its write has run.
 */
using System;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public static class PublicationExtensions
    {
        /// <summary>
        /// Returns inside the write without changing anything when the flag already matches, so
        /// repeated calls keep the first trash time. Trashing stamps TrashedDateVale with the
        /// current time and restoring clears it; LastTrashedChangedValue is refreshed on either
        /// change.
        /// </summary>
        internal static void UpdateIsTrashed(this Publication publication, bool isTrashed)
        {
            publication.Write(() =>
            {
                if (publication.IsTrashed == isTrashed)
                    return;

                publication.IsTrashed = isTrashed;
                publication.TrashedDateVale = isTrashed ? DateTimeOffset.Now : (DateTimeOffset?)null;
                publication.LastTrashedChangedValue = DateTimeOffset.Now;
            });
        }

        /// <summary>
        /// Returns false and writes nothing when the publication has no end date. Otherwise it
        /// records a last access and clears the end date. For a synchrobook it also clears the
        /// partner's end date; audio is checked before ebook.
        /// </summary>
        internal static bool MarkAsUnread(this Publication publication)
        {
            return publication.EndDate.Match(
                value =>
                {
                    publication.Write(() =>
                        {
                            publication.SaveLastAccess(DateTimeOffset.Now.Some());
                            publication.EndDateValue = null;

                            if (publication.IsAudio && publication.IsSynchrobook)
                            {
                                var linkedEbook = publication.LinkedEbook;
                                linkedEbook.MatchSome(ebook =>
                                {
                                    ebook.UpdateEndDate(Option.None<DateTimeOffset>());
                                });
                            }
                            else if (publication.IsEbook && publication.IsSynchrobook)
                            {
                                var linkedAudiobook = publication.LinkedAudiobook;
                                linkedAudiobook.MatchSome(audiobook =>
                                {
                                    audiobook.UpdateEndDate(Option.None<DateTimeOffset>());
                                });
                            }
                        });
                    return true;
                },
                () => false);
        }

        /// <summary>
        /// Reverse of MarkAsUnread: returns false and writes nothing when an end date already
        /// exists, so a finished publication keeps its first end date.
        /// </summary>
        internal static bool MarkAsRead(this Publication publication)
        {
            return publication.EndDate.Match(
                value => false,
                () =>
                {
                    publication.Write(() =>
                        {
                            publication.SaveLastAccess(DateTimeOffset.Now.Some());
                            // Set before the partner updates below, which read publication.EndDate
                            // and so receive this same timestamp.
                            publication.EndDateValue = DateTimeOffset.Now;

                            if (publication.IsAudio && publication.IsSynchrobook)
                            {
                                var linkedEbook = publication.LinkedEbook;
                                linkedEbook.MatchSome(ebook =>
                                {
                                    ebook.UpdateEndDate(publication.EndDate);
                                });
                            }
                            else if (publication.IsEbook && publication.IsSynchrobook)
                            {
                                var linkedAudiobook = publication.LinkedAudiobook;
                                linkedAudiobook.MatchSome(audiobook =>
                                {
                                    audiobook.UpdateEndDate(publication.EndDate);
                                });
                            }
                        });

                    // Both events are published only after Write has returned, and only on the
                    // path that actually set an end date.
                    PublicationEvents.MarkedAsRead.Publish();
                    AnalyticsEvents.PublicationMarkedAsRead.Publish(publication.Title, publication.Author, publication.RemoteId, publication.Progress);
                    return true;
                });
        }

        /// <summary>
        /// Replaces any earlier removal data with a new object built from the response entry and
        /// the two sync times. Both reference arguments must be non-null, or the method throws
        /// before writing.
        /// </summary>
        internal static void MarkForRemoval(this Publication publication, BookToDeleteInfo bookToDeleteInfo, DateTimeOffset serverSyncTimeUtc, DateTimeOffset localSyncTimeUtc)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (bookToDeleteInfo == null)
            {
                throw new ArgumentNullException(nameof(bookToDeleteInfo));
            }

            publication.Write(() =>
            {
                publication.RemovalDataValue = CreatePublicationRemovalData(bookToDeleteInfo, serverSyncTimeUtc, localSyncTimeUtc);
            });
        }

        private static PublicationRemovalData CreatePublicationRemovalData(BookToDeleteInfo bookToDeleteInfo, DateTimeOffset serverSyncTimeUtc, DateTimeOffset localSyncTimeUtc)
        {
            return new PublicationRemovalData()
            {
                RelativeTicksToDeleteFromDevice = bookToDeleteInfo.RelativeTicksToDeleteFromDevice,
                RelativeTicksToDeleteFromServer = bookToDeleteInfo.RelativeTicksToDeleteFromServer,
                ServerSyncTimeUtc = serverSyncTimeUtc,
                LocalSyncTimeUtc = localSyncTimeUtc
            }; 
        }

        /// <summary>
        /// Returns None when the partner link is absent. A publication that is not an ebook is cast
        /// to IAudiobook, so it must implement that interface or the cast throws.
        /// </summary>
        public static Option<Synchrobook> SynchrobookInfo(this IPublication publication)
        {
            if (publication.IsEbook)
            {
                var ebook = (IEbook)publication;
                return ebook.LinkedAudiobook
                    .Map(audio =>
                    {
                        return new Synchrobook(ebook, audio);
                    });
            }

            var audiobook = (IAudiobook)publication;
            return audiobook.LinkedEbook
                .Map(ebook =>
                {
                    return new Synchrobook(ebook, audiobook);
                });
        }

        /// <summary>
        /// An unknown IsLibraryUnlimited value (None) counts as true.
        /// </summary>
        public static bool IsLibraryUnlimitedOrDefault(this IPublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            return publication.IsLibraryUnlimited.ValueOr(true);
        }
    }
}

/*
 * Stores bookmarks and quotes as a single TextFragment Realm type, told apart by IsBookmark, and
 * keeps them in step with a remote sync. Local additions get EditTime 1, which makes
 * GetBookmarksToSync and GetQuotesToSync return them. Local deletions only set a removed flag.
 * Remote items go through ImportRemoteTextFragments, which matches each item's UniqueName against
 * RemoteIdValue to update or insert. UpdateAfterSync then deletes the publication's flagged
 * fragments and marks the rest synchronized. Changes run inside the base class's Write, and the
 * private sync helpers rely on being called from within one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Realms;
using Optional;
using Optional.Collections;

namespace Ralmetra.Mobile.Db.TextFragments
{
    /// <summary>
    /// One class serves the read, sync and write interfaces; the bookmark and quote repositories
    /// derive from it to reuse its protected query.
    /// </summary>
    internal class TextFragmentsRepository : WriteRepository<ITextFragment, TextFragment>, ITextFragmentRepository, ITextFragmentSyncRepository, ITextFragmentWriteRepository
    {
        public TextFragmentsRepository(Realm realm) : base(realm)
        {
        }

        /// <summary>
        /// Returns a query over every stored fragment of both kinds, including removed ones;
        /// callers narrow it by IsBookmark.
        /// </summary>
        protected IQueryable<TextFragment> GetAllTextFragments()
        {
            return Realm.All<TextFragment>();
        }

        public void Clear()
        {
            Clear<TextFragment>();
        }

        /// <summary>
        /// Creates a bare fragment keyed only by the given remote id and saves it at once. It has
        /// no publication, kind or position, and EditTime is not set here.
        /// </summary>
        public ITextFragment Create(Guid remoteId)
        {
            TextFragment textFragment = new()
            {
                CreatedDate = DateTimeOffset.Now,
                RemoteIdValue = remoteId.ToString()
            };

            Write(() => Realm.Add(textFragment, update: false));

            return textFragment;
        }

        /// <summary>
        /// EditTime given to locally created fragments; any value above zero puts a fragment in the
        /// pending-sync queries below.
        /// </summary>
        private const long DefaultModifiedEditTimeInMs = 1;

        /// <summary>
        /// Merges items received from a remote sync into the store, attaching newly created
        /// fragments to the given publication. Both arguments are checked before anything is
        /// written. An item is skipped when its Type is neither quote nor bookmark, or when its
        /// runtime class does not match its Type.
        /// </summary>
        public void ImportRemoteTextFragments(IEnumerable<AbstractSyncItem> abstractSyncItems,
            IPublication publication)
        {
            if (abstractSyncItems == null)
            {
                throw new ArgumentNullException(nameof(abstractSyncItems));
            }

            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // The whole loop runs in one Write so the helpers' Realm.Add calls and property
            // changes happen inside a write.
            Write(() =>
            {
                foreach (AbstractSyncItem item in abstractSyncItems)
                {
                    switch (item.Type)
                    {
                        case CustomSyncType.SyncQuote:
                            if (item is QuoteSyncItem quoteSyncItem)
                            {
                                AddOrUpdateQuote(quoteSyncItem, publication);
                            }
                            break;
                        case CustomSyncType.SyncBookmark:
                            if (item is BookmarkSyncItem bookmarkSyncItem)
                            {
                                AddOrUpdateBookmark(bookmarkSyncItem, publication);
                            }
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Pending bookmarks are those with EditTime above zero, across all publications, removed
        /// ones included.
        /// </summary>
        public IEnumerable<IBookmark> GetBookmarksToSync()
        {
            return Realm.All<TextFragment>().Where(x => x.EditTime > 0 && x.IsBookmark);
        }

        public IEnumerable<IQuote> GetQuotesToSync()
        {
            return Realm.All<TextFragment>().Where(x => x.EditTime > 0 && x.IsBookmark == false);
        }

        /// <summary>
        /// Finishes a sync for one publication. Only the persisted Publication class is accepted;
        /// any other IPublication throws ArgumentException whose message is the parameter name.
        /// </summary>
        public void UpdateAfterSync(IPublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (publication is Publication persistedPublication)
            {
                Write(() =>
                {
                    // This publication's removed fragments, just offered by its sync, are deleted
                    // before its remaining ones are marked synchronized; other publications' wait
                    // for their own sync.
                    RemoveMarkedAsRemoved(persistedPublication);
                    SetAsSynchronizedForPublication(persistedPublication);
                });

                return;
            }

            throw new ArgumentException(nameof(publication));
        }

        /// <summary>
        /// Calls SetAsSynchronized on each fragment still linked to the publication; it has to run
        /// inside a write, as it does from UpdateAfterSync.
        /// </summary>
        private static void SetAsSynchronizedForPublication(Publication publication)
        {
            foreach (TextFragment textFragment in publication.TextFragments)
            {
                textFragment.SetAsSynchronized();
            }
        }

        /// <summary>
        /// Deletes from the Realm only this publication's fragments flagged IsRemoved, in the same
        /// write that then marks the remaining ones synchronized.
        /// </summary>
        private void RemoveMarkedAsRemoved(Publication publication)
        {
            IQueryable<TextFragment> textFragmentsToRemove = publication.TextFragments.Where(x => x.IsRemoved);
            Realm.RemoveRange(textFragmentsToRemove);
        }

        /// <summary>
        /// Saves a new bookmark at textStart under a fresh random remote id, already pending sync.
        /// The "as Publication" cast gives null for other IPublication types, leaving the bookmark
        /// with no publication. uniqueName is stored as the name without a null check.
        /// </summary>
        public void AddBookmark(IPublication publication, long textStart, string uniqueName)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            TextFragment bookmark = new()
            {
                CreatedDate = DateTimeOffset.Now,
                RemoteIdValue = Guid.NewGuid().ToString(),
                IsBookmark = true,
                PublicationValue = publication as Publication,
                TextStart = textStart,
                NameValue = uniqueName,
                EditTime = DefaultModifiedEditTimeInMs //file mark to sync
            };

            Write(() => Realm.Add(bookmark, update: false));
        }

        /// <summary>
        /// Flags the bookmarks as removed in one write instead of deleting them, so they still
        /// appear in GetBookmarksToSync. Each item must be a TextFragment or the cast throws.
        /// </summary>
        public void MarkBookmarksAsRemoved(IEnumerable<IBookmark> bookmarks)
        {
            if (bookmarks == null)
            {
                throw new ArgumentNullException(nameof(bookmarks));
            }

            Write(() =>
            {
                foreach (IBookmark bookmark in bookmarks)
                {
                    ((TextFragment) bookmark).MarkAsRemoved();
                }
            });
        }

        /// <summary>
        /// Creates a pending quote whose length is the character count of text. For example,
        /// "hello" at position 120 gives TextStart 120 and TextLength 5. Returns Some of the new
        /// fragment's LocalId on every path that does not throw.
        /// </summary>
        public Option<Guid> AddQuote(IPublication publication, long position, string text, string color)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (color == null)
            {
                throw new ArgumentNullException(nameof(color));
            }

            TextFragment quote = new()
            {
                CreatedDate = DateTimeOffset.Now,
                RemoteIdValue = Guid.NewGuid().ToString(),
                IsBookmark = false,
                PublicationValue = publication as Publication,
                TextStart = position,
                TextLength = text.Length,
                ContentValue = text,
                ColorValue = color,
                EditTime = DefaultModifiedEditTimeInMs //file mark to sync
            };

            Write(() => Realm.Add(quote, update: false));

            return Option.Some(quote.LocalId);
        }

        /// <summary>
        /// Replaces a quote by flagging the old fragment removed and adding a new one with new ids,
        /// in two separate writes. The new id is not returned, and an unknown localId only skips
        /// the removal step.
        /// </summary>
        public void ReplaceQuote(IPublication publication, Guid localId, long position, string text, string color)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (color == null)
            {
                throw new ArgumentNullException(nameof(color));
            }

            // The arguments are checked before this call, so a bad argument leaves the old quote
            // untouched instead of removing it without a replacement.
            MarkAsRemoved(localId);

            AddQuote(publication, position, text, color);
        }

        /// <summary>
        /// An id with no match is ignored: FindById yields None and nothing changes.
        /// </summary>
        public void MarkAsRemoved(Guid textFragmentLocalId)
        {
            Write(() =>
            {
                Option<TextFragment> textFragmentById = FindById(textFragmentLocalId);

                textFragmentById.MatchSome(textFragment =>
                {
                    textFragment.MarkAsRemoved();
                });
            });
        }

        /// <summary>
        /// Finds the bookmark by the item's UniqueName. An existing one takes the remote removed
        /// flag and keeps its position and name when removed. A missing one is inserted, even if
        /// already removed, without EditTime, so it is not queued for sync.
        /// </summary>
        private void AddOrUpdateBookmark(BookmarkSyncItem bookmarkSyncItem, IPublication publication)
        {
            GetTextFragmentByRemoteId(bookmarkSyncItem.UniqueName)
                .Match(bookmark =>
                {
                    // The flag is set before the early return so a remote removal is recorded, and
                    // a remote false clears a local removed flag.
                    bookmark.IsRemoved = bookmarkSyncItem.Removed;

                    if (bookmarkSyncItem.Removed)
                    {
                        return;
                    }

                    bookmark.TextStart = bookmarkSyncItem.PositionInText;
                    bookmark.NameValue = bookmarkSyncItem.BookmarkName;
                }, () =>
                {
                    TextFragment newBookmark = new()
                    {
                        CreatedDate = DateTimeOffset.Now,
                        RemoteIdValue = bookmarkSyncItem.UniqueName,
                        IsBookmark = true,
                        PublicationValue = publication as Publication,
                        IsRemoved = bookmarkSyncItem.Removed,
                        TextStart = bookmarkSyncItem.PositionInText,
                        NameValue = bookmarkSyncItem.BookmarkName
                    };

                    Realm.Add(newBookmark, update: false);
                });
        }

        /// <summary>
        /// Works like AddOrUpdateBookmark; a null Text is stored as an empty string with length 0,
        /// and Color is copied as given.
        /// </summary>
        private void AddOrUpdateQuote(QuoteSyncItem quoteSyncItem, IPublication publication)
        {
            GetTextFragmentByRemoteId(quoteSyncItem.UniqueName)
                .Match(quote =>
                {
                    quote.IsRemoved = quoteSyncItem.Removed;

                    if (quoteSyncItem.Removed)
                    {
                        return;
                    }

                    quote.TextStart = quoteSyncItem.PositionInText;
                    quote.ContentValue = quoteSyncItem.Text ?? string.Empty;
                    quote.TextLength = quoteSyncItem.Text?.Length ?? 0;
                    quote.ColorValue = quoteSyncItem.Color;
                }, () =>
                {
                    TextFragment newQuote = new()
                    {
                        CreatedDate = DateTimeOffset.Now,
                        RemoteIdValue = quoteSyncItem.UniqueName,
                        IsBookmark = false,
                        PublicationValue = publication as Publication,
                        IsRemoved = quoteSyncItem.Removed,
                        TextStart = quoteSyncItem.PositionInText,
                        TextLength = quoteSyncItem.Text?.Length ?? 0,
                        ContentValue = quoteSyncItem.Text ?? string.Empty,
                        ColorValue = quoteSyncItem.Color
                    };

                    Realm.Add(newQuote, update: false);
                });
        }

        /// <summary>
        /// Searches fragments of both kinds in every publication; if several share the id, the
        /// first one Realm returns is used, otherwise None.
        /// </summary>
        private Option<TextFragment> GetTextFragmentByRemoteId(string uniqueName)
        {
            return Realm.All<TextFragment>()
                .Where(x => x.RemoteIdValue == uniqueName)
                .FirstOrNone();
        }
    }
}

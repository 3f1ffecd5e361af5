/*
 * Answers library searches and counts from the in-memory DocumentCache. Every query funnels
 * through filterVersionList, a predicate that checks one version against a SearchArgument and an
 * optional item type; list queries then pass through sortAndLimit while counts do not, so counts
 * ignore Offset and Limit. Shelf arguments split two ways: the top-rated, recently-downloaded and
 * trash shelves are rewritten as plain searches over all versions, and any other shelf is searched
 * over its stored list in DocumentCache.Shelves. Shelf paths take the Shelves lock before the
 * Versions lock.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Cache
{
    internal class CachedSearch : IDbSearch
    {
        /// <summary>
        /// Applies the filters in sequence and rejects on the first that fails, so a version is
        /// kept only when every requested condition holds. Every caller in this class passes
        /// includeTrash as false, so trash handling is decided by the argument's
        /// IncludeTrashedItems and OnlyTrashedItems flags.
        /// </summary>
        private bool filterVersionList(
                            VersionInfo v, SearchArgument arg, ItemType? type, bool includeTrash)
        {
            includeTrash = includeTrash || arg.IncludeTrashedItems || arg.OnlyTrashedItems;
            if (!includeTrash && v.IsTrashed)
                return false;

            // A null type or PaperIssues skips the category check; any other type must equal the
            // category id as its enum integer value.
            if (type != null && type != ItemType.PaperIssues)
            {
                if (v.DocumentCategory.Id != (int)type)
                    return false;
            }


            if (arg.OnlyTrashedItems && !v.IsTrashed)
                return false;

            if (arg.MinAccessCount != null)
            {
                if (v.TotalAccessCount < arg.MinAccessCount)
                    return false;
            }
            if (arg.OnlyNeverAccessed)
            {
                if (v.LastAccess != null)
                    return false;
            }
            if (arg.MinUserRating != null)
            {
                // Unrated versions never pass a minimum rating, even a minimum of 0; the top-rated
                // shelf relies on this.
                if (v.UserRating == null || v.UserRating < arg.MinUserRating)
                    return false;
            }
            if (!arg.IncludeCatalogueItems)
            {
                // A negative DocumentSize marks a catalogue item, hidden unless
                // IncludeCatalogueItems is set.
                if (v.DocumentSize < 0)
                    return false;
            }
            if (arg.DocumentId != null)
            {
                if (v.DocumentId != arg.DocumentId)
                    return false;
            }
            if (arg.OnlyAccessedAfter != null)
            {
                if (v.LastAccess == null || v.LastAccess < arg.OnlyAccessedAfter)
                    return false;
            }
            // Only whether OnlyRatedAfterLastSync is set matters here; the version then needs a
            // non-null, nonzero UserRatingEdited.
            if (arg.OnlyRatedAfterLastSync != null)
            {
                if (v.UserRatingEdited == null || v.UserRatingEdited == 0)
                    return false;
            }
            if (!arg.IncludeSamples)
            {
                if (v.IsSample)
                    return false;
            }
            if (arg.OmitImportedItems)
            {
                if (v.Document.IsLocalOnly)
                    return false;
            }
            if (arg.OnlyImportedItems)
            {
                if (!v.Document.IsLocalOnly)
                    return false;
            }
            if (arg.OnlyUnlimited)
            {
                if (!v.IsUnlimited)
                    return false;
            }

            if (arg.OnlyWithAudioSynchronized)
            {
                if (!v.HasAudioSynchronized)
                    return false;
            }

            if (arg.OmitUnlimited)
            {
                if (v.IsUnlimited)
                    return false;
            }
            // Keeps versions accessed after their last metadata sync: LastMetaSync 100 with
            // LastAccess 150 stays, while equal values or a missing timestamp drop the version.
            if (arg.OnlyNotSynchronized)
            {
                if (v.LastMetaSync == null || v.LastAccess == null
                        || v.LastMetaSync >= v.LastAccess)
                    return false;
            }
            if (arg.OnlyWithTrashStateChanges)
            {
                if (v.LastTrashChange == null)
                    return false;
            }
            if (arg.TrashSyncTimestamp != null)
            {
                if (v.LastTrashChange == null
                        || v.LastTrashChange < arg.TrashSyncTimestamp)
                    return false;
            }
            // A null or empty IncludeList means no restriction; otherwise both DocumentId and
            // Version must match one entry.
            if (arg.IncludeList != null && arg.IncludeList.Count > 0)
            {
                bool isIncluded = false;

                foreach (var device in arg.IncludeList)
                {

                    if (device.DocId == v.DocumentId && device.Version == v.Version)
                    {
                        isIncluded = true;
                        break;
                    }
                }
                if (!isIncluded)
                    return false;
            }
            if (arg.OmitPlatformExtension)
            {
                if (v.IsPlatformExtension)
                    return false;
            }
            if (arg.OmitManuals)
            {
                if (v.IsManual)
                    return false;
            }
            if (!arg.AllowEbooks && v.DocumentCategory.IsEpub)
                return false;

            if (!arg.AllowPapers && v.DocumentCategory.IsPaper)
                return false;

            // AllowedContent works as a bit mask: the version passes when it shares at least one
            // bit with it, so allowing A|B admits a version of type B. Versions with ContentType
            // NA skip this check.
            if (v.ContentType != ContentType.NA)
            {
                if (((arg.AllowedContent & v.ContentType) == 0))
                    return false;
            }

            if (arg.OnlyDownloaded)
            {
                if (!v.HasDownloadedContent())
                    return false;
            }

            // A null, empty or "*" pattern disables text matching; otherwise the lowered pattern
            // is tested against document name, author and issue name, and one hit is enough.
            if (!string.IsNullOrEmpty(arg.Pattern) && !arg.Pattern.Equals("*"))
            {
                bool match = false;
                string arg_pattern = arg.Pattern.ToLower();

                switch (arg.Match)
                {
                    case SearchMatch.EXACT:
                        match = v.DocumentName.ToLower().Equals(arg_pattern)
                                || (v.DocumentAuthor != null && v.DocumentAuthor.ToLower().Equals(arg_pattern))
                                || (v.IssueName != null && v.IssueName.ToLower().Equals(arg_pattern));
                        break;
                    case SearchMatch.PREFIX:
                        match = v.DocumentName.ToLower().StartsWith(arg_pattern)
                                || (v.DocumentAuthor != null && v.DocumentAuthor.ToLower().StartsWith(arg_pattern))
                                || (v.IssueName != null && v.IssueName.ToLower().StartsWith(arg_pattern));
                        break;
                    // Both flags together mean a substring match anywhere in the text.
                    case SearchMatch.PREFIX | SearchMatch.SUFFIX:
                        match = v.DocumentName.ToLower().Contains(arg_pattern)
                                || (v.DocumentAuthor != null && v.DocumentAuthor.ToLower().Contains(arg_pattern))
                                || (v.IssueName != null && v.IssueName.ToLower().Contains(arg_pattern));
                        break;
                    case SearchMatch.SUFFIX:
                        match = v.DocumentName.ToLower().EndsWith(arg_pattern)
                                || (v.DocumentAuthor != null && v.DocumentAuthor.ToLower().EndsWith(arg_pattern))
                                || (v.IssueName != null && v.IssueName.ToLower().EndsWith(arg_pattern));
                        break;
                }
                // A Match value outside the four handled cases leaves match false, so the version
                // is rejected.
                if (!match)
                    return false;
            }
            return true;
        }

        public int TotalMatchingItems(SearchArgument arg, ItemType? type)
        {
            if (arg is ShelfSearchArgument)
            {

                // Shelf arguments are counted by GetCountFromShelf so the built-in shelves get the
                // same rewrites as in findOnShelf.
                return GetCountFromShelf((ShelfSearchArgument)arg, type);
            }
            lock (DocumentCache.Versions)
            {
                int itemsSelected = 0;
                foreach (var v in DocumentCache.Versions)
                {
                    if (filterVersionList(v.Value, arg, type, false))
                        itemsSelected++;
                }
                return itemsSelected;
            }
        }

        /// <summary>
        /// Mirrors findOnShelf for counting: the three built-in shelves become searches over all
        /// versions, other shelves are counted from their stored list, and an unknown shelf id
        /// gives 0. The rewritten argument is made with new SearchArgument, whose type is never
        /// ShelfSearchArgument, so the call back into TotalMatchingItems cannot come back here.
        /// </summary>
        private int GetCountFromShelf(ShelfSearchArgument arg, ItemType? type)
        {
            if (arg.BookShelfId == UserItemFactory.Bookshelves.TopRated.Id)
            {
                var argc = new SearchArgument(arg);

                // Setting the minimum to 0 when none was given leaves out unrated versions, since
                // filterVersionList rejects a null rating under any minimum.
                if (arg.MinUserRating == null)
                    argc.MinUserRating = 0;


                return TotalMatchingItems(argc, type);
            }
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.RecentlyDownloaded.Id)
            {
                var argc = new SearchArgument(arg);

                argc.OmitManuals = argc.OmitPlatformExtension = true;
                return TotalMatchingItems(argc, type);
            }
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.Trash.Id)
            {
                var argc = new SearchArgument(arg)
                {
                    OnlyTrashedItems = true
                };

                return TotalMatchingItems(argc, type);
            }


            lock (DocumentCache.Shelves)
                lock (DocumentCache.Versions)
                {
                    int itemsSelected = 0;
                    if (DocumentCache.Shelves.ContainsKey(arg.BookShelfId))
                    {
                        foreach (VersionInfo v in DocumentCache.Shelves[arg.BookShelfId])
                        {
                            if (filterVersionList(v, arg, type, false))
                                itemsSelected++;
                        }
                    }
                    return itemsSelected;
                }

        }


        /// <summary>
        /// Counts application versions that pass the filter and also have a DocumentId of 0 or
        /// more; versions with negative document ids are left out.
        /// </summary>
        public int TotalAppsExcludingExtensions(SearchArgument arg)
        {
            lock (DocumentCache.Versions)
            {

                int itemsSelected = 0;
                foreach (var v in DocumentCache.Versions)
                {
                    if (filterVersionList(v.Value, arg, ItemType.Application, false))
                        if (v.Value.DocumentId >= 0)
                            itemsSelected++;
                }
                return itemsSelected;
            }
        }


        /// <summary>
        /// Scans cached documents, not versions, under the Documents lock. The pattern is tested as
        /// a lowered substring of name or author, with null, empty or "*" meaning no filter, then
        /// the category id must equal cat.Id. The result is sorted with MemoryDocumentComparator
        /// but not paged.
        /// </summary>
        public List<DocumentInfo> FindByCategory(CategoryInfo cat, ItemSortOrder sort, string pattern)
        {
            lock (DocumentCache.Documents)
            {
                var toret = new List<DocumentInfo>();

                foreach (var v in DocumentCache.Documents)
                {
                    if (!string.IsNullOrEmpty(pattern) && !pattern.Equals("*"))
                    {
                        string s = pattern.ToLower();
                        if (!v.Value.Name.ToLower().Contains(s)
                            && !v.Value.Author.ToLower().Contains(s))
                            continue;
                    }
                    if (v.Value.Category.Id == cat.Id)
                    {
                        toret.Add(v.Value);
                    }
                }
                toret.Sort(new MemoryDocumentComparator(sort));
                return toret;
            }
        }

        /// <summary>
        /// Builds and sorts the full list from FindByCategory only to count it.
        /// </summary>
        public int TotalMatchingDocuments(CategoryInfo cat, ItemSortOrder sort, string pattern)
        {
            return FindByCategory(cat, sort, pattern).Count;
        }



        /// <summary>
        /// Shelf arguments go to findOnShelf and plain ones to find, both with no item type
        /// restriction.
        /// </summary>
        public List<VersionInfo> FindAll(SearchArgument arg)
        {
            if (arg is ShelfSearchArgument)
                return findOnShelf((ShelfSearchArgument)arg, null);
            else
                return find(arg, null);
        }

        public List<VersionInfo> FindBooks(SearchArgument arg)
        {
            return find(arg, ItemType.Book);
        }

        public List<VersionInfo> FindPapers(SearchArgument arg)
        {
            return find(arg, ItemType.Paper);
        }

        public List<VersionInfo> FindApplications(SearchArgument arg)
        {
            return find(arg, ItemType.Application);
        }

        /// <summary>
        /// Sets OmitPlatformExtension on the caller's argument only for this search; the finally
        /// block restores the old value even if find throws.
        /// </summary>
        public List<VersionInfo> FindApplications(SearchArgument arg, bool omitPlatformExtensions)
        {
            var old = arg.OmitPlatformExtension;

            try
            {
                arg.OmitPlatformExtension = omitPlatformExtensions;

                return find(arg, ItemType.Application);
            }
            finally
            {
                arg.OmitPlatformExtension = old;
            }
        }


        /// <summary>
        /// Sorting and paging run while the Versions lock is still held, and each call returns a
        /// new list.
        /// </summary>
        private List<VersionInfo> find(SearchArgument arg, ItemType? type)
        {
            lock (DocumentCache.Versions)
            {
                List<VersionInfo> toret = new List<VersionInfo>();

                foreach (var v in DocumentCache.Versions)
                {
                    if (filterVersionList(v.Value, arg, type, false))
                    {
                        toret.Add(v.Value);
                    }
                }
                return sortAndLimit(arg, toret, new MemoryVersionComparator(arg.Order));
            }
        }

        private List<VersionInfo> findOnShelf(ShelfSearchArgument arg, ItemType? type)
        {
            if (arg.BookShelfId == UserItemFactory.Bookshelves.TopRated.Id)
            {
                var arg2 = new SearchArgument(arg);

                // The top-rated shelf is always ordered by rating, highest first, and drops
                // unrated versions unless the caller set a minimum.
                arg2.Order = ItemSortOrder.USER_RATING_DESC;
                if (arg.MinUserRating == null)
                    arg2.MinUserRating = 0;

                var x = find(arg2, type);

                return x;
            }
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.RecentlyDownloaded.Id)
            {
                var arg2 = new SearchArgument(arg);

                // Recently downloaded is always ordered by download date, newest first, and hides
                // manuals and platform extensions.
                arg2.Order = ItemSortOrder.DATE_DOWNLOAD_DESC;
                arg2.OmitManuals = arg2.OmitPlatformExtension = true;
                var x = find(arg2, type);

                return x;
            }
            else if (arg.BookShelfId == UserItemFactory.Bookshelves.Trash.Id)
            {
                var arg2 = new SearchArgument(arg)
                {
                    OnlyTrashedItems = true
                };

                var x = find(arg2, type);

                return x;
            }


            // Any other shelf searches only the versions stored on it, taking Shelves before
            // Versions as GetCountFromShelf does.
            lock (DocumentCache.Shelves)
                lock (DocumentCache.Versions)
                {
                    List<VersionInfo> toret = new List<VersionInfo>();

                    if (!DocumentCache.Shelves.ContainsKey(arg.BookShelfId))
                        return toret;


                    foreach (VersionInfo v in DocumentCache.Shelves[arg.BookShelfId])
                    {
                        if (filterVersionList(v, arg, type, false))
                        {
                            toret.Add(v);
                        }
                    }
                    return sortAndLimit(arg, toret, new MemoryVersionComparator(arg.Order));
                }
        }

        /// <summary>
        /// Sorts and pages the caller's own list in place and returns that same list.
        /// </summary>
        public List<VersionInfo> Sort(SearchArgument arg, List<VersionInfo> result)
        {
            return sortAndLimit(arg, result, new MemoryVersionComparator(arg.Order));
        }

        /// <summary>
        /// Sorts in place unless the order is NO_SORT, then drops the first Offset items and cuts
        /// the rest to Limit, where -1 means no limit. With 10 matches, Offset 3 and Limit 5, the
        /// result is the 4th to 8th sorted items. Offset must not exceed the list length, since
        /// RemoveRange throws when the range runs past the end.
        /// </summary>
        private List<VersionInfo> sortAndLimit(SearchArgument arg, List<VersionInfo> list, IComparer<VersionInfo> comparer)
        {
            if (comparer != null && arg.Order != ItemSortOrder.NO_SORT)
                list.Sort(comparer);

            if (arg.Offset > 0)
                list.RemoveRange(0, arg.Offset);

            if (arg.Limit != -1 && list.Count > arg.Limit)
                list.RemoveRange(arg.Limit, list.Count - arg.Limit);

            return list;
        }
    }
}

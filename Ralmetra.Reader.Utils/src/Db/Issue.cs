using System;
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Reader.Utils.Db
{
    /// <summary>
    /// Helper class for issue handling (abstracted away from main VersionInfo instance)
    /// </summary>
    public static class Issue
    {
        /// <summary>
        /// Days constant value to remove issue from trash
        /// </summary>
        private const int DAYS = 30;
        /// <summary>
        /// Number of minutes to wait after sync before removing issues form db
        /// </summary>
        private const int MINUTES_AFTER_SYNC = 3;

        /// <summary>
        /// Checks if given issue has miniature
        /// </summary>
        /// <param name="version">VersionInfo which is inspected</param> 
        /// <returns>true, if issue has miniature, false otherwise</returns>
        public static bool hasMiniature(VersionInfo version)
        {
            // Existence of the icon file decides the miniature; the first argument is passed as
            // null for every lookup in this class.
            return Ralmetra.Reader.IO.Docs.fileExists(null, version.IconUrl);
        }

        /// <summary>
        /// Gets path to issue's miniature if such exists; If not, gets path
        /// of default image (no image)
        /// </summary>
        /// <param name="version">VersionInfo which is inspected</param> 
        /// <returns>Path of miniature, or default picture</returns>
        public static string getMiniaturePath(VersionInfo version)
        {
            // Falls back to the bundled "book.png" when the icon file is missing, so the caller
            // always gets a path.
            if (Ralmetra.Reader.IO.Docs.fileExists(null, version.IconUrl))
                return version.IconUrl;

            //else return default image - no image
            return "book.png";
        }


        /// <summary>
        /// Removes the specified issue to trash bookshelf.
        /// </summary>
        /// <param name="ver">Version to remove.</param>
        /// <param name="deletePaper">Determines whether paper edition should be deleted to or not</param>
        /// <param name="removeFromShelves">Determines whether the issue is removed from all its shelves</param>
        public static void moveToTrash(VersionInfo ver, bool deletePaper, bool removeFromShelves = true)
        {
            // Catalogue shortcuts never go to trash: they are taken off the clipboard shelf, the
            // shelf is saved, and the version record is deleted outright.
            if (ver.IsCatalogueShortcut)
            {
                UserItemFactory.Bookshelves.Clipboard.delDocument(ver);
                UserItemFactory.Bookshelves.Clipboard.save();
                VersionInfo.delete(ver);
                return;
            }

            // Shelf removal happens before the trash step so the issue is not left on any shelf
            // while also in trash.
            if (removeFromShelves)
            {
                foreach (IBookShelf bs in UserItemFactory.Bookshelves.getAllShelves(ver))
                    bs.delDocument(ver);
            }

            // With deletePaper every version of the document is trashed, not just this issue.
            if (deletePaper)
                UserItemFactory.Bookshelves.Trash.addAllDocumentVersions(ver.Document);
            else
                UserItemFactory.Bookshelves.Trash.addDocument(ver);
        }

        /// <summary>
        /// Gets text for acknowledge dialog before removing issue to trash
        /// </summary>
        /// <param name="ver">VersionInfo instance</param>
        /// <returns>Acknowledge message</returns>
        public static string GetRemoveAckText(VersionInfo ver)
        {
            // Local-only documents are checked first, so they get the local text even if they are
            // samples or papers.
            if (ver.Document.IsLocalOnly)
                return string.Format(StringResources.doc_trash_local, ver.DocumentName);

            if (ver.IsSample)
                return getSampleDeleteForeverAckText(ver);

            // For non-sample server items, papers ask about removing all versions.
            return getDeleteAckText(ver, ver.Document.Category.IsPaper);
        }


        /// <summary>
        /// Gets acknowledge message for removing item text
        /// </summary>
        /// <param name="ver">issue which will be removed</param>
        /// <param name="delPaper">Determines whether all versions of the paper are removed</param>
        /// <returns>Acknowledge message</returns>
        public static string getDeleteAckText(VersionInfo ver, bool delPaper)
        {
            if (delPaper)
                return string.Format(StringResources.doc_trash_all_ack, ver.DocumentName);

            // Only reached when delPaper is false; a paper request takes precedence over the
            // shortcut text.
            if (ver.IsCatalogueShortcut)
                return string.Format(StringResources.doc_trash_catalogue, ver.DocumentName);

            return string.Format(StringResources.doc_trash_ack, ver.DocumentName);
        }

        public static string getSampleDeleteForeverAckText(VersionInfo ver)
        {
            return string.Format(StringResources.doc_trash_sample_forever, ver.DocumentName);
        }

        public static string getDisplayName(VersionInfo version)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            // Platform extensions store a localization key as their name, so it is resolved
            // through the localizer.
            if (version.IsPlatformExtension)
                return IoCContainer.Instance.Resolve<ILocalize>().GetText(version.DocumentName);

            // Papers are shown as document name plus issue name, separated by a space.
            if (version.DocumentCategory.IsPaper)
                return string.Format("{0} {1}", version.DocumentName, version.IssueName);

            return version.DocumentName;
        }

        public static List<VersionInfo> getMostPopular(int items)
        {
            return getMostPopular(items, Retrieval.NONE);
        }

        public static List<VersionInfo> getMostPopular(int items, Retrieval additional)
        {
            var result = new List<VersionInfo>();
            // Zero or negative counts return an empty list without querying.
            if (items <= 0)
                return result;
            
            // First pass: items opened at least once, ordered by access count, with platform
            // extensions left out.
            var criterium = new SearchArgument()
            {
                DetailsLevel = Retrieval.DEFAULT | additional,
                Limit = items,
                MinAccessCount = 1,
                Order = ItemSortOrder.ACCESS_COUNT_DESC,
                OmitPlatformExtension = true
            };

            result.AddRange(ItemSearch.FindAll(criterium));

            //if not enough results, fill up with most popular versions
            if (items > result.Count)
            {
                // Ids already in the result, used to skip duplicates while filling; the value is
                // unused.
                var existing = new Dictionary<long, long>();

                foreach (var v in result)
                    existing.Add(v.Id, 1);

                // Second pass looks only at the last 30 days.
                var stopTime = DateTime.Now.Subtract(new TimeSpan(30 * TimeSpan.TicksPerDay));
                var list = VersionInfo.getMostPopular(0, items, stopTime);
                addRangeToMostPopular(result, list, existing, items);
                //fallback
                if (items > result.Count)
                {
                    // Last pass has no date bound, so older items fill any gap left.
                    list = VersionInfo.getMostPopular(0, items);
                    addRangeToMostPopular(result, list, existing, items);
                }
            }

            return result;
        }

        private static void addRangeToMostPopular(List<VersionInfo> popular, List<VersionInfo> list, Dictionary<long, long> duplicates, int maxCount)
        {
            int index = 0;
            // Stops at maxCount or the end of the list; e.g. items 5 with 3 found takes at most 2
            // new, non-duplicate entries.
            while (popular.Count < maxCount && index < list.Count)
            {
                var ver = list[index++];
                if (duplicates.ContainsKey(ver.Id))
                    continue;

                popular.Add(ver);
                duplicates.Add(ver.Id, 1);
            }
        }

        public static void removeOldPapers()
        {
            // No configured maximum age means old papers are never removed.
            if (!Config.Instance.MaxPaperAge.HasValue)
                return;

            var siarg = new SearchArgument()
                {
                    Order = ItemSortOrder.DATE_DOWNLOAD_ASC,
                    OnlyDownloaded = true
                };

            // Sorted by download date so the loop can stop at the first paper that is young
            // enough.
            var papers = ItemSearch.FindPapers(siarg);

            if (papers.Count == 0)
                return;

            // MaxPaperAge is in days; e.g. 7 removes papers downloaded more than 7 days ago.
            var maxAge = new TimeSpan(Config.Instance.MaxPaperAge.Value, 0, 0, 0); //age = day
            var minDate = DateTime.Now.Subtract(maxAge);

            foreach (var ver in papers)
            {
                // Relies on the ascending download order; everything after this one is newer.
                if (minDate.Ticks <= ver.DownloadDate.Ticks)
                    break; //reached non-old paper

                Ralmetra.Core.Utils.Diag.Log.Warning(null, "removing paper: {0}[{1}] - its too old", ver.DocumentName, ver.Version);
                // A failure on one paper is logged and the loop moves on to the rest.
                try
                {
                    foreach (var content in ver.GetContent())
                        Ralmetra.Reader.IO.Docs.Delete(content);
                    // Marked not downloaded only after all its content files were deleted.
                    ver.SetDownloadedNone();
                }
                catch (Exception e)
                {
                    Ralmetra.Core.Utils.Diag.Log.Warning(null, "failed to remove: {0}[{1}] - {2}", ver.DocumentName, ver.Version, e);
                }
            }
        }
    }
}

/*
 * Holds documents, versions, shelves and content records in static in-memory dictionaries loaded
 * from SQL storage, answers reads from them, and sends most writes to storage on one background
 * thread. Methods lock the dictionaries themselves, and those that take more than one do so in the
 * order Content, Documents, Shelves, Versions. A write changes the dictionaries under those locks
 * and then queues a persistence action, which the DbUpdater thread runs later in queue order;
 * FinishUpdater lets a caller wait for the queue to drain. The dictionaries are filled by
 * resetCache on the first read of any of the four cache properties. The comparators at the end
 * order documents and versions in memory by a sort flag.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Utils.Diag;
using System.Threading;
using System.Diagnostics;

namespace Ralmetra.Reader.Db.Cache
{
    /// <summary>
    /// Edits the cached shelf lists, which map a shelf id to the versions on it, and queues the
    /// matching persistence action.
    /// </summary>
    class CachedShelves
    {
        /// <summary>
        /// With leaveManuals false the whole shelf entry goes; otherwise the list is replaced by
        /// one holding only manual and platform-extension versions, in their old order. An unknown
        /// id changes nothing in memory, but the persist action is still queued.
        /// </summary>
        internal void clearContent(long id, bool leaveManuals, Action peristAction)
        {
            lock (DocumentCache.Shelves)
            {
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Shelves.ContainsKey(id))
                    {
                        if (!leaveManuals)
                        {
                            DocumentCache.Shelves.Remove(id);
                        }
                        else
                        {
                            List<VersionInfo> all = DocumentCache.Shelves[id];
                            List<VersionInfo> manuals = new List<VersionInfo>();
                            foreach (VersionInfo item in all)
                            {
                                if (item.IsManual || item.IsPlatformExtension)
                                {
                                    manuals.Add(item);
                                }
                            }
                            DocumentCache.Shelves[id] = manuals;
                        }
                    }
                    DocumentCache.QueueDbUpdate(peristAction);
                }
            }
        }

        /// <summary>
        /// Builds a new list and stores it, rather than editing the old one: kept items first come
        /// from the current list minus the ids in deleted, then each added entry whose key is not
        /// among the kept ids is inserted at the front. Example: shelf [A(1), B(2)], deleted {2},
        /// added {3:C, 1:A2} gives [C, A], because key 1 is still kept. A null deleted keeps
        /// everything; a null added adds nothing.
        /// </summary>
        internal void updateShelfContent(long id, Dictionary<long, VersionInfo> deleted,
            Dictionary<long, VersionInfo> added, Action persistAction)
        {
            lock (DocumentCache.Shelves)
            {
                lock (DocumentCache.Versions)
                {
                    List<VersionInfo> items = null;
                    if (!DocumentCache.Shelves.ContainsKey(id))
                    {
                        items = new List<VersionInfo>();
                    }
                    else
                    {
                        items = DocumentCache.Shelves[id];
                    }
                    List<VersionInfo> newItems = new List<VersionInfo>();
                    // Used only as a set of the kept version ids, so the keys of added are matched
                    // against version ids.
                    Dictionary<long, long> newVers = new Dictionary<long, long>();
                    foreach (var item in items)
                    {
                        if (deleted == null || !deleted.ContainsKey(item.Id))
                        {
                            newItems.Add(item);
                            newVers[item.Id] = item.Id;
                        }
                    }
                    if (added != null)
                    {
                        foreach (var item in added)
                        {
                            // An id listed in both deleted and added is missing from this set, so
                            // it is put back at the front.
                            if (!newVers.ContainsKey(item.Key))
                            {
                                // Inserting at index 0 one by one leaves the added items ahead of
                                // the kept ones, in reverse of the order added enumerates them.
                                newItems.Insert(0, item.Value);
                            }
                        }
                    }
                    DocumentCache.Shelves[id] = newItems;
                    DocumentCache.QueueDbUpdate(persistAction);
                }
            }
        }

        /// <summary>
        /// Drops the shelf from memory only; unlike the other shelf edits, it queues no persistence
        /// action.
        /// </summary>
        internal void clearShelfContent(long shelfId)
        {
            lock (DocumentCache.Shelves)
            {
                DocumentCache.Shelves.Remove(shelfId);
            }
        }
    }

    /// <summary>
    /// Serves version lookups from DocumentCache.Versions and applies deletes and resets to the
    /// cache first, queuing the matching call on the wrapped mapping for the background thread.
    /// Notepad is read straight from the wrapped mapping.
    /// </summary>
    class CachedVersionInfoMapping: IVersionInfoMapping
    {
        private readonly IVersionInfoMapping persistance;
        internal CachedVersionInfoMapping(IVersionInfoMapping persistanceMapping)
        {
            persistance = persistanceMapping;
        }

        public VersionInfo Notepad
        {
            get { return persistance.Notepad; }
        }

        /// <summary>
        /// Scans every cached version for a matching Id rather than using the dictionary key;
        /// returns null when none matches.
        /// </summary>
        public VersionInfo getById(long id)
        {
            lock (DocumentCache.Versions)
            {
                foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                {
                    if (item.Value.Id == id)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The retrieval argument is ignored; the answer always comes from the cache.
        /// </summary>
        public VersionInfo getById(long id, Retrieval retrieval)
        {
            return getById(id);
        }

        /// <summary>
        /// Keeps the highest Version seen for the document; on equal numbers the first one found
        /// stays. Example: versions 1, 3 and 2 give 3. Returns null when the document has no cached
        /// version.
        /// </summary>
        public VersionInfo getLatestVersion(long docId)
        {
            VersionInfo latestVer = null;
            lock (DocumentCache.Versions)
            {
                foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                {
                    if (item.Value.DocumentId == docId)
                    {
                        if (latestVer == null || latestVer.Version < item.Value.Version)
                        {
                            latestVer = item.Value;
                        }
                    }
                }
            }
            return latestVer;
        }

        public VersionInfo getVersionInfo(long docId, long version)
        {
            lock (DocumentCache.Versions)
            {
                foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                {
                    if (item.Value.DocumentId == docId && item.Value.Version == version)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True only when a cached version matches both the document id and the version number.
        /// </summary>
        public bool exists(long docId, long version)
        {
            return getVersionInfo(docId, version) != null;
        }

        /// <summary>
        /// Collects versions not yet indexed, leaving out any whose DocumentId is 100 or lower.
        /// </summary>
        public List<VersionInfo> getNonIndexed()
        {
            List<VersionInfo> noinds = new List<VersionInfo>();
            lock (DocumentCache.Versions)
            {
                foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                {
                    if (!item.Value.IsIndexed && item.Value.DocumentId > 100)
                    {
                        noinds.Add(item.Value);
                    }
                }
            }

            return noinds;
        }

        /// <summary>
        /// Builds the full list only to count it, so it costs a full scan each call.
        /// </summary>
        public int getNonIndexedCount()
        {
            return getNonIndexed().Count;
        }

        /// <summary>
        /// With a null categoryId every version flagged IsNew is counted; otherwise only those
        /// whose category id matches. The null test comes first, so DocumentCategory is read only
        /// when a category is given.
        /// </summary>
        public int getNeverAccessedCount(long? categoryId)
        {
            int count = 0;
            lock (DocumentCache.Versions)
            {
                foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                {
                    VersionInfo ver = item.Value;
                    if (ver.IsNew)
                    {
                        count += (categoryId != null && categoryId != ver.DocumentCategory.Id) ? 0 :1;
                    }
                }
            }
            return count;
        }

        public bool delete(VersionInfo ver)
        {
            return delete(ver.Id, ver.DocumentId);
        }

        /// <summary>
        /// Throws InvalidOperationException when the version is not cached. Removes the version and
        /// its content, and the document too once no other cached version points at it. Returns
        /// true only in that last case, so the caller can tell the document itself is gone.
        /// </summary>
        public bool delete(long id, long docId)
        {
            lock (DocumentCache.Content)
            {
                lock (DocumentCache.Documents)
                {
                    lock (DocumentCache.Versions)
                    {
                        if (getById(id) == null)
                        {
                            throw new InvalidOperationException("version not found");
                        }
                        DocumentCache.Content.Remove(id);
                        DocumentCache.Versions.Remove(id);
                        bool docFound = false;
                        foreach (KeyValuePair<long, VersionInfo> item in DocumentCache.Versions)
                        {
                            if (item.Value.DocumentId == docId)
                            {
                                docFound = true;
                                break;
                            }
                        }
                        if (!docFound)
                        {
                            DocumentCache.Documents.Remove(docId);
                        }
                        // The ids are captured by the lambda, so the storage delete runs later on
                        // the updater thread with these values.
                        DocumentCache.QueueDbUpdate(() =>
                        {
                            persistance.delete(id, docId);
                        });
                        return !docFound;
                    }
                }
            }
        }

        /// <summary>
        /// Clears time spent, access count and the edited rating on each version that is not
        /// trashed, and stamps both sync times with one shared timestamp. Trashed versions keep
        /// their values.
        /// </summary>
        public void setUpToDate()
        {
            DateTime syncDate = DateTime.Now;
            lock (DocumentCache.Versions)
            {
                foreach (var ver in DocumentCache.Versions)
                {
                    VersionInfo v = ver.Value;
                    if (v.IsTrashed)
                    {
                        continue;
                    }
                    v.TimeSpent = v.AccessCount = 0;
                    v.UserRatingEdited = null;
                    v.LastMetaSync = v.LastRatingSync = syncDate;
                }
                DocumentCache.QueueDbUpdate(() =>
                {
                    persistance.setUpToDate();
                });
            }
        }

        /// <summary>
        /// Walks the content map, so versions with no content entry at all, such as manual and
        /// platform-extension ones that resetCache gives none, never appear. A version appears when
        /// its content dictionary is empty and it is not a sample, manual or platform extension.
        /// </summary>
        public List<VersionInfo> getNoContentVersions()
        {
            List<VersionInfo> sans = new List<VersionInfo>();
            lock (DocumentCache.Content)
            {
                lock (DocumentCache.Versions)
                {
                    foreach (KeyValuePair<long, Dictionary<int, ContentInfo>> item in DocumentCache.Content)
                    {
                        if (item.Value.Count == 0) // nie ma zadnych contentow
                        {
                            // Indexes Versions directly, so a content key without a matching
                            // version throws KeyNotFoundException.
                            VersionInfo ver = DocumentCache.Versions[item.Key];
                            if (ver.IsSample || ver.IsManual || ver.IsPlatformExtension)
                                continue;
                            sans.Add(ver);
                        }
                    }
                }
            }
            return sans;
        }

        /// <summary>
        /// Holds the Content, Documents and Versions locks across both the search and the deletes,
        /// so other threads using those locks wait until all are done. The locks delete takes are
        /// reentered, as Monitor locks are reentrant.
        /// </summary>
        public void RemoveAllUnlimited()
        {
            lock (DocumentCache.Content)
            {
                lock (DocumentCache.Documents)
                {
                    lock (DocumentCache.Versions)
                    {
                        SearchArgument sa = new SearchArgument();
                        sa.OnlyUnlimited = true;
                        List<VersionInfo> unlims = ItemSearch.FindAll(sa);
                        foreach (var item in unlims)
                        {
                            delete(item);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Owns the shared dictionaries, their lazy load from storage, and the queue of persistence
    /// actions run on the DbUpdater thread.
    /// </summary>
    public static class DocumentCache
    {
        private static readonly string Tag = typeof(DocumentCache) + "";
        /// <summary>
        /// The storage that resetCache reads the full cache from.
        /// </summary>
        private static readonly ICacheStorage storage = new SqlCacheStorage();

        /// <summary>
        /// Backing fields: resetCache works on these directly because the properties below call
        /// ensureInitialized, which during the first load would call resetCache again.
        /// </summary>
        private static readonly Dictionary<long, DocumentInfo> docs = new Dictionary<long, DocumentInfo>();
        private static readonly Dictionary<long, VersionInfo> vers = new Dictionary<long, VersionInfo>();
        /// <summary>
        /// Shelf id to the versions on it; the list entries are the same objects held in vers.
        /// </summary>
        private static readonly Dictionary<long, List<VersionInfo>> shelves = new Dictionary<long, List<VersionInfo>>();
        /// <summary>
        /// Version id to its content records keyed by their Order.
        /// </summary>
        private static readonly Dictionary<long, Dictionary<int, ContentInfo>> conts 
            = new Dictionary<long, Dictionary<int, ContentInfo>>();

        internal static Dictionary<long, DocumentInfo> Documents
        {
            get
            {
                ensureInitialized();
                return docs;
            }
        }
        internal static Dictionary<long, VersionInfo> Versions
        {
            get
            {
                ensureInitialized();
                return vers;
            }
        }
        internal static Dictionary<long, List<VersionInfo>> Shelves
        {
            get
            {
                ensureInitialized();
                return shelves;
            }
        }
        internal static Dictionary<long, Dictionary<int, ContentInfo>> Content
        {
            get
            {
                ensureInitialized();
                return conts;
            }
        }


        private static volatile bool initialized = false;
        private static readonly object initLock = new object();
        /// <summary>
        /// Double-checked: the volatile flag lets later calls return without locking, and the
        /// second check under initLock stops two threads from both loading.
        /// </summary>
        private static void ensureInitialized()
        {
            if (initialized) return;
            lock (initLock)
            {
                if (initialized) return;
                resetCache();
                initialized = true;
            }
        }


        /// <summary>
        /// Field initializers run before this body, so the updates queue already exists when the
        /// thread starts. As a background thread it does not keep the process alive.
        /// </summary>
        static DocumentCache()
        {
            // start background update thread
            dbUpdateThread = new Thread(dbUpdater);
            dbUpdateThread.IsBackground = true;
            dbUpdateThread.Name = "DbUpdater";
            dbUpdateThread.Start();
        }

        /// <summary>
        /// Empties all four dictionaries and reloads them from storage while holding their locks,
        /// in the same order the other methods use.
        /// </summary>
        internal static void resetCache()
        {
            Stopwatch.StartNew();
            lock (conts)
            {
                lock (docs)
                {
                    lock (shelves)
                    {
                        lock (vers)
                        {
                            docs.Clear();
                            vers.Clear();
                            conts.Clear();
                            shelves.Clear();
                            // przeladuj do pamieci
                            // docs
                            foreach (var item in storage.getAllDocuments())
                            {
                                docs.Add(item.Id, item);
                            }
                            // vers
                            List<VersionInfo> allVers = storage.getAllVersions();
                            Dictionary<VersionInfo, List<ContentInfo>> allContent = storage.getAllContent(allVers);
                            foreach (var item in allVers)
                            {
                                // The version with the Notepad id is stored as the shared
                                // VersionInfo.Notepad object, not the loaded copy, so the cache
                                // and the Notepad property refer to one instance.
                                if (item.Id == VersionInfo.Notepad.Id)
                                {
                                    vers.Add(item.Id, VersionInfo.Notepad);
                                }
                                else
                                {
                                    vers.Add(item.Id, item);
                                }
                                
                                // Manual and platform-extension versions get no content
                                // dictionary.
                                if (!item.IsManual && !item.IsPlatformExtension)
                                {
                                    // content/publication
                                    List<ContentInfo> cons = allContent[item];
                                    // A duplicate version id is logged, and its content map is
                                    // then replaced with a new one.
                                    if(conts.ContainsKey(item.Id)) Log.Error("conts for v.id={0} already created!", item.Id);
                                    conts[item.Id] = new Dictionary<int, ContentInfo>();
                                    foreach (var ci in cons)
                                    {
                                        try
                                        {
                                            // A second record with the same Order throws here; it
                                            // is logged and skipped, so the first one loaded wins.
                                            conts[item.Id].Add(ci.Order, ci);
                                        }catch(ArgumentException)
                                        {
                                            Log.Error("conts for v.id={0} order {1} already exists!", item.Id, ci.Order);
                                        }
                                    }
                                }
                            }
                            // shelves
                            foreach (var item in storage.getShelfItems())
                            {
                                if (!shelves.ContainsKey(item.shelfId))
                                {
                                    shelves[item.shelfId] = new List<VersionInfo>();
                                }
                                // Each shelf row must name a loaded version id, else the indexer
                                // throws; the list gets the cached object, so shelf entries share
                                // instances with Versions.
                                shelves[item.shelfId].Add(vers[item.versionId]);
                            }
                        }
                    }
                }
            }
        }
        #region db update thread

        /// <summary>
        /// Queues a null marker and waits until no marker is left in the queue; the updater runs
        /// actions one at a time in order, so by then every action queued earlier has finished.
        /// Returns at once when the queue is empty and waitForCurrentAction is false.
        /// </summary>
        public static void FinishUpdater(bool waitForCurrentAction = false)
        {
            lock (updates)
            {
                if (updates.Count == 0 && !waitForCurrentAction) return;
                QueueDbUpdate(null); // marker, signalled back when reached
                // Monitor.Wait releases the queue lock while waiting, so the updater can dequeue;
                // the loop re-checks because pulses also come from QueueDbUpdate.
                do Monitor.Wait(updates); while (updates.Contains(null));
            }
            // The empty lock block returns only once the updater thread is outside any action it
            // is running.
            if (waitForCurrentAction)
            {
                // zablokuj sobie invoklock, czyli doczekaj na zakonczenie aktualnego zadania
                lock (dbUpdaterInvokeLock)
                {
                }
            }
        }

        /// <summary>
        /// PulseAll wakes both the updater thread and any FinishUpdater waiters; each re-checks its
        /// own condition.
        /// </summary>
        internal static void QueueDbUpdate(Action action)
        {
            lock (updates)
            {
                updates.Enqueue(action);
                Monitor.PulseAll(updates);
            }
        }

        private static readonly System.Threading.Thread dbUpdateThread;
        private static readonly Queue<Action> updates = new Queue<Action>();
        private static readonly object dbUpdaterInvokeLock = new object();
        /// <summary>
        /// Takes actions from the queue one at a time and runs each outside the queue lock, so
        /// callers can keep queuing while an action runs.
        /// </summary>
        private static void dbUpdater()
        {       
            while (true)
            {                
                Action action = null;             
                lock (updates)
                {
                    while (updates.Count == 0) Monitor.Wait(updates);
                    action = updates.Dequeue();
                    // A null is a FinishUpdater marker, not an action: waiters are woken and
                    // nothing is run.
                    if (action == null)
                    {
                        Monitor.PulseAll(updates); // info, ze dotarto do znacznika
                        continue;
                    }
                }
                try
                {
                    // The invoke lock is held for exactly the time an action runs, which is what
                    // FinishUpdater waits on.
                    lock (dbUpdaterInvokeLock)
                    {
                        action();
                    }
                }
                catch (Exception ex)
                {
                    // A failed action is logged and dropped; the loop goes on with the next one.
                    Log.Warning("DBUpdaterThread", "failed to update DB: {0}", ex);
                }
            }
        }
        #endregion

        #region update-insert

        /// <summary>
        /// With sync the persist action runs on the calling thread before the cache is touched, so
        /// if it throws the cache keeps the old document. Without sync the cache changes first and
        /// the action is queued.
        /// </summary>
        internal static void updateOrInsertDocument(DocumentInfo doc, Action persistAction, bool sync)
        {
            lock (Documents)
            {
                lock (Versions)
                {
                    if (sync)
                    {
                        persistAction();
                    }
                    Documents[doc.Id] = doc;
                    if (!sync)
                    {
                        QueueDbUpdate(persistAction);
                    }
                }
            }
        }

        internal static void updateOrInsertVersion(VersionInfo ver, Action persistAction, bool sync)
        {
            lock (Versions)
            {
                if (sync)
                {
                    persistAction();
                    Versions[ver.Id] = ver;
                }
                else
                {
                    QueueDbUpdate(persistAction); 
                }
                Versions[ver.Id] = ver;
            }
        }

        /// <summary>
        /// Creates the version's content dictionary on first use; a record with an Order already
        /// present replaces the old one.
        /// </summary>
        internal static void updaterOrInsertContent(ContentInfo ci, Action persistAction)
        {
            lock (Content)
            {
                lock (Versions)
                {
                    if (!Content.ContainsKey(ci.Version.Id))
                    {
                        Content[ci.Version.Id] = new Dictionary<int, ContentInfo>();
                    }
                    Content[ci.Version.Id][ci.Order] = ci;
                    QueueDbUpdate(persistAction);
                }
            }
        }
        #endregion

        #region compound

        /// <summary>
        /// Counts cached versions whose DocumentId matches the document, by a full scan.
        /// </summary>
        internal static int getVersionCount(DocumentInfo doc)
        {
            lock (Versions)
            {
                int count = 0;
                foreach (KeyValuePair<long, VersionInfo> item in Versions)
                {
                    if (item.Value.DocumentId == doc.Id)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Versions with no user rating count as 0 in the sum. Example: ratings 4, none and 5 give
        /// (4 + 0 + 5) / 3 = 3.0. A document with no cached versions gives 0.
        /// </summary>
        internal static double getAverageRating(DocumentInfo doc)
        {
            lock (Versions)
            {
                int count = 0;
                double sum = 0;
                foreach (KeyValuePair<long, VersionInfo> item in Versions)
                {
                    if (item.Value.DocumentId == doc.Id)
                    {
                        count++;
                        sum += item.Value.UserRating.HasValue ? item.Value.UserRating.Value : 0;
                    }
                }
                if (count == 0)
                {
                    return 0;
                }
                return sum / count;
            }
        }
        #endregion
    }

    /// <summary>
    /// One shelf row as returned by storage.getShelfItems; resetCache reads shelfId and versionId.
    /// </summary>
    class ShelfItem
    {
        internal long shelfId;
        internal long versionId;
        internal DateTime addedDate;
    }

    /// <summary>
    /// Orders documents by one exact sort value; null documents sort before non-null ones.
    /// </summary>
    class MemoryDocumentComparator : IComparer<DocumentInfo>
    {
        ItemSortOrder order;

        internal MemoryDocumentComparator(ItemSortOrder order)
        {
            this.order = order;
        }

        public int Compare(DocumentInfo one, DocumentInfo two)
        {
            if (one == null && two == null)
            {
                return 0;
            }
            if (one == null)
            {
                return -1;
            }
            if (two == null)
            {
                return 1;
            }

            // The switch matches whole values, so a value combining several flags falls to the
            // default case. DESC cases negate the ascending comparison; the date cases read each
            // document's LatestVersion.
            switch (order)
            {
                case ItemSortOrder.DATE_DOWNLOAD_ASC:
                    return one.LatestVersion.DownloadDate.CompareTo(two.LatestVersion.DownloadDate);
                case ItemSortOrder.DATE_DOWNLOAD_DESC:
                    return -1 * one.LatestVersion.DownloadDate.CompareTo(two.LatestVersion.DownloadDate);
                case ItemSortOrder.DATE_PUBLISH_ASC:
                    return one.LatestVersion.PublishDate.CompareTo(two.LatestVersion.PublishDate);
                case ItemSortOrder.DATE_PUBLISH_DESC:
                    return -1 * one.LatestVersion.PublishDate.CompareTo(two.LatestVersion.PublishDate);
                case ItemSortOrder.USER_RATING_DESC:
                    return -1 * one.AverageVersionRating.CompareTo(two.AverageVersionRating);
                case ItemSortOrder.USER_RATING_ASC:
                    return one.AverageVersionRating.CompareTo(two.AverageVersionRating);
                case ItemSortOrder.NONE: 
                    return 0;
                // An unsupported order is logged and every pair is treated as equal, so the sort
                // leaves input order undefined rather than failing.
                default: Log.Warning(null, "not supported paper sort = {0}", order);
                    return 0;
            }
        }
    }

    /// <summary>
    /// Orders versions by a bitwise set of sort flags; only the first matching flag, in the order
    /// tested in Compare, decides the result.
    /// </summary>
    class MemoryVersionComparator : IComparer<VersionInfo>
    {
        /// <summary>
        /// The sort flags tested bitwise in Compare.
        /// </summary>
        ItemSortOrder so;
        internal MemoryVersionComparator(ItemSortOrder order)
        {
            if ((so & ItemSortOrder.AUTHOR_DESC) != 0 && (so & ItemSortOrder.AUTHOR_ASC) != 0)
            {
                throw new Exception("specified both sort by author asc and desc");
            }
            if ((so & ItemSortOrder.NAME_DESC) != 0 && (so & ItemSortOrder.NAME_ASC) != 0)
            {
                throw new Exception("specified both sort by name asc and desc");
            }
            if ((so & ItemSortOrder.DATE_READ_DESC) != 0 && (so & ItemSortOrder.DATE_READ_ASC) != 0)
            {
                throw new Exception("specified both sort by date asc and desc");
            }
            if ((so & ItemSortOrder.ACCESS_COUNT_DESC) != 0 && (so & ItemSortOrder.ACCESS_COUNT_ASC) != 0)
            {
                throw new Exception("specified both sort by access count asc and desc");
            }
            if ((so & ItemSortOrder.USER_RATING_DESC) != 0 && (so & ItemSortOrder.USER_RATING_ASC) != 0)
            {
                throw new Exception("specified both sort by user rating asc and desc");
            }
            if ((so & ItemSortOrder.DATE_DOWNLOAD_DESC) != 0 && (so & ItemSortOrder.DATE_DOWNLOAD_ASC) != 0)
            {
                throw new Exception("specified both sort by user rating asc and desc");
            }
            if ((so & ItemSortOrder.DATE_PUBLISH_DESC) != 0 && (so & ItemSortOrder.DATE_PUBLISH_ASC) != 0)
            {
                throw new Exception("specified both sort by user rating asc and desc");
            }
            if ((so & ItemSortOrder.VERSION_NUMBER_DESC) != 0 && (so & ItemSortOrder.VERSION_NUMBER_ASC) != 0)
            {
                throw new Exception("specified both sort by access count asc and desc");
            }
            this.so = order;
        }

        public int Compare(VersionInfo x, VersionInfo y)
        {
            // No flags at all orders by ascending Id.
            if (so == 0 /*default asc*/)
            {
                return x.Id.CompareTo(y.Id);
            }
            // Flags are tested in a fixed priority: name, author, date read, rating, access count,
            // publish date, download date, version number, shelf date added. The first hit
            // returns, so later flags never break ties.
            if ((so & ItemSortOrder.NAME_DESC) != 0)
            {
                return -1 * x.DocumentName.CompareTo(y.DocumentName);
            }
            else if ((so & ItemSortOrder.NAME_ASC) != 0)
            {
                return x.DocumentName.CompareTo(y.DocumentName);
            }
            else if ((so & ItemSortOrder.AUTHOR_DESC) != 0)
            {
                // A null author on x sorts after a non-null one here, the mirror of the ascending
                // case below where nulls come first.
                return -1 * (x.DocumentAuthor!=null ?x.DocumentAuthor.CompareTo(y.DocumentAuthor) : y.DocumentAuthor==null?0:-1);
            }
            else if ((so & ItemSortOrder.AUTHOR_ASC) != 0)
            {
                if (x.DocumentAuthor == null)
                {
                    if (y.DocumentAuthor != null) return -1;
                    else return 0;
                }
                return x.DocumentAuthor.CompareTo(y.DocumentAuthor);
            }
            else if ((so & ItemSortOrder.DATE_READ_DESC) != 0)
            {
                // A version never accessed uses its DownloadDate in place of LastAccess.
                DateTime dateX = x.LastAccess == null ? x.DownloadDate : (DateTime) x.LastAccess;
                DateTime dateY = y.LastAccess == null ? y.DownloadDate : (DateTime) y.LastAccess;
                return -1 * dateX.CompareTo(dateY);
            }
            else if ((so & ItemSortOrder.DATE_READ_ASC) != 0)
            {
                DateTime dateX = x.LastAccess == null ? x.DownloadDate : (DateTime)x.LastAccess;
                DateTime dateY = y.LastAccess == null ? y.DownloadDate : (DateTime)y.LastAccess;
                return dateX.CompareTo(dateY);
            }
            else if ((so & ItemSortOrder.USER_RATING_DESC) != 0)
            {
                // Unrated versions sort after rated ones in descending order and before them in
                // ascending order.
                if (x.UserRating == null && y.UserRating == null) return 0;
                if (x.UserRating == null) return 1;
                if (y.UserRating == null) return -1;
                return -1 * x.UserRating.Value.CompareTo(y.UserRating.Value);
            }
            else if ((so & ItemSortOrder.USER_RATING_ASC) != 0)
            {
                if (x.UserRating == null && y.UserRating == null) return 0;
                if (x.UserRating == null) return -1;
                if (y.UserRating == null) return 1;
                return x.UserRating.Value.CompareTo(y.UserRating.Value);
            }
            else if ((so & ItemSortOrder.ACCESS_COUNT_DESC) != 0)
            {
                return -1 * x.TotalAccessCount.CompareTo(y.TotalAccessCount);
            }
            else if ((so & ItemSortOrder.ACCESS_COUNT_ASC) != 0)
            {
                return x.TotalAccessCount.CompareTo(y.TotalAccessCount);
            }
            else if ((so & ItemSortOrder.DATE_PUBLISH_DESC) != 0)
            {
                return -1 * x.PublishDate.CompareTo(y.PublishDate);
            }
            else if ((so & ItemSortOrder.DATE_PUBLISH_ASC) != 0)
            {
                return x.PublishDate.CompareTo(y.PublishDate);
            }
            else if ((so & ItemSortOrder.DATE_DOWNLOAD_DESC) != 0)
            {
                return -1 * x.DownloadDate.CompareTo(y.DownloadDate);
            }
            else if ((so & ItemSortOrder.DATE_DOWNLOAD_ASC) != 0)
            {
                return x.DownloadDate.CompareTo(y.DownloadDate);
            }
            else if ((so & ItemSortOrder.VERSION_NUMBER_DESC) != 0)
            {
                return -1 * x.Version.CompareTo(y.Version);
            }
            else if ((so & ItemSortOrder.VERSION_NUMBER_ASC) != 0)
            {
                return x.Version.CompareTo(y.Version);
            }
            else if ((so & ItemSortOrder.SHELF_DATE_ADDED_DESC) != 0)
            {
                // Compares by category id first, then by content type when the categories match.
                int res = x.DocumentCategory.Id.CompareTo(y.DocumentCategory.Id);
                if (res == 0)
                {
                    res = x.ContentType.CompareTo(y.ContentType);
                }
                return res;
            }
            // Any flag set that matched none of the cases above throws, with the flag value as the
            // message.
            throw new NotSupportedException(so + "");
        }


    }
}

/*
 * Defines the abstract persistent model of the reader's library: catalogue entries, categories,
 * content items, plugin DLLs, documents, DRM keys, plugins and their permissions, samples, sync
 * records and reading-time statistics. Most classes expose static lookups that forward to one
 * mapping object built in a static field, mostly Sql* mappings; document lookups go through a
 * CachedDocumentMapping wrapped around the SQL one. DocObjectsFactory likewise forwards creation
 * to one SqlObjectsFactory, and each object persists itself through save(). DocumentInfo and
 * PluginInfo record pending version and permission changes in paired added/deleted dictionaries,
 * and updatePermissions empties its pair once applied. TimeStatsCache reloads its aggregates from
 * a retriever under a single lock on every read.
 */
using System.Collections.Generic;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.Documents;
using System;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Cache;

namespace Ralmetra.Reader.Db.Documents
{
    public abstract class CatalogueVersionInfo : VersionInfo
    {
		public override string IconUrl
		{
			get { return "book.png"; }
		}
        public override string DocumentUrl
        {
            get { return FileName; }
        }

        /// <summary>
        /// A catalogue entry has no content of its own: creating, clearing or deleting content
        /// throws NotSupportedException, while the lookups below return an empty list or null, so
        /// code that only reads content sees nothing instead of an error.
        /// </summary>
        public override ContentInfo CreateContent()
        {
            throw new NotSupportedException();
        }

        public override List<ContentInfo> GetContent()
        {
            return new List<ContentInfo>(); 
        }

        public override List<ContentInfo> GetContent(ContentType type)
        {
            return new List<ContentInfo>();
        }

        public override ContentInfo GetContentByFilename(string name)
        {
            return null;
        }

        public override ContentInfo GetContentByOrder(int order)
        {
            return null;
        }

        public override void ClearContent()
        {
            throw new NotSupportedException();
        }
        public override void DeleteContent(ContentInfo ci)
        {
            throw new NotSupportedException();
        }

        public override ContentInfo GetContentByHash(byte[] hash)
        {
            return null;
        }	

		/// <summary>
		/// The state is kept in the inherited DocumentSize field, cast between the enum and int, so
		/// for catalogue entries the size column doubles as the state. Setting ORDERED also turns
		/// on AutoUpdate of the owning Document, which must then be set; any other value leaves
		/// AutoUpdate as it is.
		/// </summary>
		public CatalogueItemState CatalogueState
		{
			get { return (CatalogueItemState) DocumentSize; }
			set
			{
				DocumentSize = (int) value;
				if (value == CatalogueItemState.ORDERED)
					Document.AutoUpdate = true; //ordered items must be updated
			}
		}
    }

    /// <summary>
    /// Categories are identified by fixed ids, 1 for Application, 2 for Book (IsEpub) and 3 for
    /// Paper, and the instances come from one static SqlCategoryMapping.
    /// </summary>
    public abstract class CategoryInfo
    {
        static ICategoryMapping mapping = new SqlCategoryMapping();
        /// <summary>
        /// Matches the three ids handled by getById and listed by All.
        /// </summary>
        public const int CATEGORY_COUNT = 3;

        public virtual long Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }

        public bool IsEpub
        {
            get { return Id == 2; }
        }

        public bool IsApplication
        {
            get { return Id == 1; }
        }

        public bool IsPaper
        {
            get { return Id == 3; }
        }

        public static CategoryInfo Book
        {
            get { return mapping.Book; }
        }

        public static CategoryInfo Application
        {
            get { return mapping.Application; }
        }

        public static CategoryInfo Paper
        {
            get { return mapping.Paper; }
        }

        public static List<CategoryInfo> All
        {
            get
            {
				// A new list is built on each call, in the order Book, Application, Paper, which
				// is not id order.
				return new List<CategoryInfo>() {mapping.Book, mapping.Application, mapping.Paper};
            }
        }

        /// <summary>
        /// Any id other than 1, 2 or 3 yields null; for example getById(2) returns mapping.Book,
        /// whose IsEpub is true.
        /// </summary>
        public static CategoryInfo getById(long idx)
        {
            CategoryInfo info = null;
            switch (idx)
            {
                case 1:
                    info = mapping.Application;
                    break;
                case 2:
                    info = mapping.Book;
                    break;
                case 3:
                    info = mapping.Paper;
                    break;
            }
            return info;
        }
    }

    public abstract class ContentInfo : DocObject
    {
        public virtual VersionInfo Version { get; set; }
        public virtual string Filename { get; set; }
        public virtual int Order { get; set; }
        public virtual int Size { get; set; }
        public virtual byte[] MD5Hash { get; set; }
        public virtual ContentType ContentType { get; set; }

        public virtual int DownloadedSize { get; set; }
        /// <summary>
        /// Download state comes from comparing DownloadedSize with Size: with Size 100, a
        /// DownloadedSize of 40 is partial, 100 is downloaded and 0 is not downloaded. When Size is
        /// 0, IsDownloaded and IsNotDownloaded are both true.
        /// </summary>
        public bool IsPartiallyDownloaded { get { return DownloadedSize > 0 && DownloadedSize < Size; } }
        public bool IsDownloaded { get { return DownloadedSize == Size; } }
        public bool IsNotDownloaded { get { return DownloadedSize == 0; } }

        /// <summary>
        /// A null argument matches only a null MD5Hash; otherwise both arrays must have the same
        /// length and equal bytes at every index.
        /// </summary>
        public bool HashEquals(byte[] hash)
        {
            if (hash == null)
                return MD5Hash == null;
            // The argument is known to be non-null here, so this test is true exactly when MD5Hash
            // is null.
            if (MD5Hash == null ^ hash == null)
                return false;
            if (MD5Hash.Length != hash.Length)
                return false;
            for (int i = 0; i < hash.Length; i++)
            {
                if (hash[i] != MD5Hash[i]) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Static members forward to one SqlDllMapping; an instance ties a plugin id to a file, a
    /// temporary file and a Delete flag.
    /// </summary>
    public abstract class DllInfo : DocObject
    {
        static IDllInfoMapping mapping = new SqlDllMapping();

        public static void delete(DllInfo info)
        {
            mapping.delete(info);
        }

        public static bool isRegisteredDll(string dllFile)
        {
            return mapping.isRegisteredDll(dllFile);
        }

        public static DllInfo getPluginDll(long pluginId, string file)
        {
            return mapping.getPluginDll(pluginId, file);
        }

        public static List<DllInfo> UpdatedDlls
        {
            get { return mapping.UpdatedDlls; }
        }

        public static List<DllInfo> ToDelete
        {
            get { return mapping.ToDelete; }
        }

        public virtual long PluginId { get; set; }
        public virtual string File { get; set; }
        public virtual string TempFile { get; set; }
        public virtual bool Delete { get; set; }
        
    }

    /// <summary>
    /// Base of every persisted object; each concrete subclass writes itself to storage in save().
    /// </summary>
    public abstract class DocObject
    {
        public abstract void save();
    }

    /// <summary>
    /// Callers obtain concrete objects through this single SqlObjectsFactory without referring to
    /// the SQL subclasses.
    /// </summary>
    public static class DocObjectsFactory
    {
        static IDocObjectsFactory factory = new SqlObjectsFactory();

        public static VersionInfo CreateVersionInfo()
        {
            return factory.CreateVersionInfo();
        }

        public static DllInfo CreateDllInfo()
        {
            return factory.CreateDllInfo();
        }

        public static DocumentInfo CreateDocumentInfo(long id)
        {
            return factory.CreateDocumentInfo(id);
        }

        public static PluginInfo CreatePluginInfo(long id, string name)
        {
            return factory.CreatePluginInfo(id, name);
        }

        public static PluginPermissionInfo CreatePluginPermissionInfo()
        {
            return factory.CreatePluginPermissionInfo();
        }

        public static SampleInfo CreateSampleInfo(long verId, long docId)
        {
            return factory.CreateSampleInfo(verId, docId);
        }

        public static SynchronizationInfo CreateSynchronizationInfo()
        {
            return factory.CreateSynchronizationInfo();
        }

        public static SyncItemInfo CreateSyncItemInfo()
        {
            return factory.CreateSyncItemInfo();
        }

        public static TimeStatsInfo CreateTimeStatsInfo(DateTime start, VersionInfo ver)
        {
            return factory.CreateTimeStatsInfo(start, ver);
        }

        public static UserFileInfo CreateUserFileInfo()
        {
            return factory.CreateUserFileInfo();
        }

		public static CatalogueVersionInfo CreateCatalogueVersionInfo(DetailedItemResponse item, string url)
		{
			return factory.CreateCatalogueVersionInfo(item, url);
		}
    }

    public abstract class DocumentInfo : DocObject
    {
        /// <summary>
        /// Lookups pass through CachedDocumentMapping, which wraps the SQL mapping.
        /// </summary>
        static IDocumentInfoMapping mapping = new CachedDocumentMapping(new SqlDocumentMapping());

        public static DocumentInfo getById(long id)
        {
            return mapping.getById(id);
        }

        public static List<DocumentInfo> AllCustom
        {
            get { return mapping.AllCustom; }
        }

        public static List<DocumentInfo> PlatformExtensions
        {
            get { return mapping.PlatformExtensions; }
        }

        public static void setAutoUpdateAll(bool autoUpdate)
        {
            mapping.setAutoUpdateAll(autoUpdate);
        }

        public static bool IsAutoUpdateAll
        {
            get { return mapping.IsAutoUpdateAll; }
        }

        public static void setAutoUpdateForGiven(List<long> idsToSet)
        {
            mapping.setAutoUpdateForGiven(idsToSet);
        }


        public static bool exists(long id)
        {
            return mapping.exists(id);
        }

        public static void delete(long id)
        {
            mapping.delete(id);
        }

        public virtual long Id { get; protected set; }
        public virtual string Name { get; set; }

        public virtual string TempFileName { get; set; }

        public virtual int UpdateState { get; set; }
        public virtual int UpdatePolicy { get; set; }
        public virtual bool IsLocalOnly { get; set; }
        public virtual string Author { get; set; }

        /// <summary>
        /// Pending version changes keyed by version number; adding a version removes it from the
        /// deleted map and deleting removes it from the added map, so a number is in at most one of
        /// the two.
        /// </summary>
        protected Dictionary<long, VersionInfo> versionsAdded = new Dictionary<long, VersionInfo>();
        protected Dictionary<long, VersionInfo> versionsDeleted = new Dictionary<long, VersionInfo>();

        /// <summary>
        /// Loaded on first use by LatestVersion and replaced or cleared by addVersion and
        /// delVersion.
        /// </summary>
        VersionInfo latestVersion;
        /// <summary>
        /// When set by a subclass, these values answer LatestVersionId, LatestPublishDate,
        /// LatestVersionIconUrl and the average rating without loading the latest version.
        /// </summary>
        protected long? latestVerId;
        protected DateTime? latestDate;
        protected string latestIcon;
        protected double? averageRating;

        protected long catId;
        bool autoUpdate = true;

        public VersionInfo LatestVersion
        {
            get
            {
                // A null result is not stored, so each later access queries again until a version
                // exists.
                if (latestVersion == null)
                {
                    latestVersion = VersionInfo.getLatestVersion(Id);
                    // The loaded version is linked back to this instance so its Document is this
                    // object.
                    if (latestVersion!=null) //this may happen during db transition to new version
                        latestVersion.Document = this;
                }
                return latestVersion;
            }
        }

        public long LatestVersionId
        {
            get { return latestVerId ?? LatestVersion.Id; }
        }

        public DateTime LatestPublishDate
        {
            get { return latestDate ?? LatestVersion.PublishDate; }
        }

        public string LatestVersionIconUrl
        {
            // An empty string counts as unset, so the icon falls back to the latest version's
            // IconUrl.
            get { return !string.IsNullOrEmpty(latestIcon) ? latestIcon : LatestVersion.IconUrl; }
        }

        public double AverageVersionRating { get { return getAverageVersionRating(); } }

        public double getAverageVersionRating()
        {
            // The database is read at most once per instance; after that the stored value is
            // returned.
            if (averageRating == null)
                averageRating = getAverageRatingFromDb();
            return ((double) averageRating);
        }

        protected abstract double getAverageRatingFromDb();

        /// <summary>
        /// Looks up a stored version by this document's Id and a version number on every call;
        /// versions pending in versionsAdded are not seen here.
        /// </summary>
        public virtual VersionInfo this[long idx]
        {
            get
            {
                return VersionInfo.getVersionInfo(Id, idx);
            }
        }
            
        /// <summary>
        /// Only a version number not yet stored is taken: it is recorded as added, any pending
        /// delete of it is cancelled and it is attached to this document. Adding a second unsaved
        /// version with the same number makes Dictionary.Add throw, since the indexer only checks
        /// stored versions.
        /// </summary>
        public void addVersion(VersionInfo vi)
        {
            if (this[vi.Version] == null)
            {
                versionsAdded.Add(vi.Version, vi);
                versionsDeleted.Remove(vi.Version);
                vi.Document = this;

                // May load the latest version first; the new version becomes the cached latest
                // only if isNewerThan says so.
                if (vi.isNewerThan(LatestVersion))
                    latestVersion = vi;
            }
        }

        /// <summary>
        /// The version must belong to this document by Id, otherwise an exception is thrown.
        /// </summary>
        public void delVersion(VersionInfo vi)
        {
            if (vi.Document.Id != Id)
                throw new Exception("Invalid document id: " + vi.Document.Id + " instead of " + Id);
            
            // A stored version is marked deleted and any pending add is dropped; if it is the
            // cached latest instance the cache is cleared so the next LatestVersion reloads.
            if (this[vi.Version] != null)
            {
                versionsDeleted.Add(vi.Version, vi);
                versionsAdded.Remove(vi.Version);

                if (ReferenceEquals(vi, latestVersion))
                    latestVersion = null;
            }
            else if (versionsAdded.Remove(vi.Version) && latestVersion != null && latestVersion.Version == vi.Version)
                latestVersion = null;
        }

        public abstract bool hasVersion(long version);
        public abstract int NeverAccesedVersionCount { get; }
        public abstract void decreaseAccessedVersionCount();

        public virtual CategoryInfo Category
        {
            // Only the id is kept; the getter resolves it through CategoryInfo.getById each time,
            // so an id outside 1 to 3 returns null.
            get { return CategoryInfo.getById(catId); }
            set { catId = value.Id; }
        }

        public abstract EncryptionKey DrmKey { get; set; }

        public virtual bool AutoUpdate
        {
            get { return autoUpdate; }
            set { autoUpdate = value; }
        }

        public abstract int VersionCount { get; }

        public abstract VersionInfo[] Versions { get; }

        public bool IsCatalogueShortcut
        {
            get { return LatestVersion.IsCatalogueShortcut; }
        }

        public bool IsOrderedItem
        {
            get { return LatestVersion.IsOrderedItem; }
        }

	    public bool IsPlatformExtension
	    {
            // Platform extensions are the documents with negative ids.
            get { return Id < 0; }
	    }

        public bool IsManual
        {
            get
            {
                // True only for one fixed author together with one of two fixed titles, compared
                // exactly and case-sensitively.
                if (Author == "Ralmetra" && (Name == "Pierwsze kroki" || Name == "Get started"))
                    return true;

                return false;
            }
        }
	}

    /// <summary>
    /// Document Key is a DRM key used to decrypt document.
    /// In this implementation DocumentKey holds the id of its Document.
    /// </summary>
    public abstract class DocumentKey : DocObject, IDisposable
    {
        /// <summary>
        /// Static lookups and deletes go through one SqlDocumentKeyMapping.
        /// </summary>
        static IDocumentKeyMapping mapping = new SqlDocumentKeyMapping();

        /// <summary>
        /// A new empty EncryptionKey until Key is assigned.
        /// </summary>
        protected EncryptionKey key = new EncryptionKey();

        public virtual EncryptionKey Key { get { return key; } set { key = value; } }

        public abstract void Dispose();

        public static DocumentKey KeyForDocumentId(long id)
        {
            return mapping.KeyForDocumentId(id);
        }

        public static DocumentKey KeyForDocument(DocumentInfo doc)
        {
            return mapping.KeyForDocument(doc);
        }

        public static void delete(long id)
        {
            mapping.delete(id);
        }

        public long DocumentId { get; set; }
    }

    public abstract class PluginInfo : DocObject
    {
        static IPluginMapping mapping = new SqlPluginMapping();

        public const int DLL_HELPER_ID = 6;

        public static List<PluginInfo> DefaultPlugins
        {
            get { return mapping.DefaultPlugins; }
        }

        public static List<PluginInfo> CustomPlugins
        {
            get { return mapping.CustomPlugins; }
        }

        public static PluginInfo getById(long id)
        {
            return mapping.getById(id);
        }

        public static List<PluginInfo> getByName(string name)
        {
            return mapping.getByName(name);
        }

        public static PluginInfo getByClassName(string cName)
        {
            return mapping.getByClassName(cName);
        }

        public static List<PluginInfo> getByType(int type)
        {
            return mapping.getByType(type);
        }

        public static List<PluginInfo> getPluginsInfo()
        {
            return mapping.getPluginsInfo();
        }

        public static void delPluginInfo(long id)
        {
            mapping.delPluginInfo(id);
        }

        internal static void deleteAllCustom()
        {
            mapping.deleteAllCustom();
        }

        public virtual long Id { get; protected set; }
        public virtual string Name { get; protected set; }
        public virtual string Provider { get; set; }
        public virtual string Description { get; set; }
        public virtual int PluginType { get; set; }
        public virtual long Version { get; set; }
        public virtual bool IsEnabled { get; set; }
        public virtual int LoadIndex { get; set; }
        /// <summary>
        /// A LoadIndex of zero or below marks a default plugin.
        /// </summary>
        public bool IsDefaultPlugin { get { return LoadIndex <= 0; } }
        /// <summary>
        /// Plugins of type DLL_HELPER_ID (6) count as DLL helpers.
        /// </summary>
        public bool IsDllHelper { get { return PluginType == DLL_HELPER_ID; } }
        public virtual PluginUpdateState UpdateState { get; set; }
        public virtual DateTime LastUpdate { get; set; }
        public virtual string AssemblyName { get; set; }
        public virtual string ClassName { get; set; }
        public virtual string TempUpdateFile { get; set; }
        public virtual long? MaxCoreVersion { get; set; }

        public abstract string PluginInterfaceName { get; }

        /// <summary>
        /// Pending permission changes; keys compare by Type and Level through
        /// PluginPermissionInfo.Equals, and the value stored here is always 1.
        /// </summary>
        protected readonly Dictionary<PluginPermissionInfo, int> permissionsAdded = new Dictionary<PluginPermissionInfo, int>();
        protected readonly Dictionary<PluginPermissionInfo, int> permissionsDeleted = new Dictionary<PluginPermissionInfo, int>();

        /// <summary>
        /// Does nothing if the permission is already pending as added; otherwise it cancels a
        /// pending delete of the same Type and Level and stamps this plugin's Id on it.
        /// </summary>
        public void addPermission(PluginPermissionInfo pp)
        {
            if (!permissionsAdded.ContainsKey(pp))
            {
                permissionsAdded.Add(pp, 1);
                permissionsDeleted.Remove(pp);
                pp.PluginId = Id;
            }
        }

        /// <summary>
        /// Marks the permission deleted once and drops any pending add of it.
        /// </summary>
        public void delPermission(PluginPermissionInfo pp)
        {
            if (!permissionsDeleted.ContainsKey(pp))
            {
                permissionsAdded.Remove(pp);
                permissionsDeleted.Add(pp, 1);
            }
        }

        public abstract PluginPermissionInfo[] Permissions { get; }

        public abstract void clearPermissions();

        /// <summary>
        /// Reads the stored permissions first, lets the subclass remove the pending deletions, then
        /// saves each pending addition whose Type and Level are not already stored; for example an
        /// added permission equal to a stored one is not saved again. Both pending maps are emptied
        /// at the end, even when nothing was written.
        /// </summary>
        protected void updatePermissions()
        {
            List<PluginPermissionInfo> current = PluginPermissionInfo.getPluginPermissions(Id);
			if (permissionsDeleted.Count > 0)
				clearDeletedPermissions(current);

            if (permissionsAdded.Count > 0)
            {
                foreach (PluginPermissionInfo ppi in permissionsAdded.Keys)
                {
                    bool exists = false;
                    foreach (PluginPermissionInfo cppi in current)
                        if (cppi.Equals(ppi))
                        { exists = true; break; }

                    if (!exists)
                    {
                        ppi.PluginId = Id;
                        ppi.save();
                    }
                }
            }
            permissionsAdded.Clear();
            permissionsDeleted.Clear();
        }

        protected abstract void clearDeletedPermissions(List<PluginPermissionInfo> current);

        /// <summary>
        /// Plugins are equal when their Ids are equal, whatever their other fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is PluginInfo))
                return false;
            return ((PluginInfo) obj).Id == Id;
        }

        public override int GetHashCode()
        {
            // The long Id is cast to int, so ids beyond the int range can share a hash code, which
            // Equals still tells apart.
            return (int) Id;
        }
    }

    public abstract class PluginPermissionInfo : DocObject
    {
        static IPermissionMapping mapping = new SqlPermissionMapping();

        public static List<PluginPermissionInfo> getPluginPermissions(long pluginId)
        {
            return mapping.getPluginPermissions(pluginId);
        }

        public virtual PermissionLevel Level { get; set; }
        public virtual PermissionType Type { get; set; }
        public virtual bool IsGranted { get; set; }
        public virtual long PluginId { get; protected internal set; }
        public virtual int Id { get; protected set; }
        public PluginInfo Plugin { get { return PluginInfo.getById(PluginId); } }

        protected PluginPermissionInfo() 
        {
            // Id stays -1 until a subclass sets it.
            Id = -1;
        }

        public override bool Equals(object obj)
        {
            var ppi = obj as PluginPermissionInfo;
            if (ppi == null)
                return false;

            // Only Type and Level are compared, so PluginId and IsGranted do not affect equality;
            // this is what lets the permission dictionaries and updatePermissions match entries.
            return ppi.Type == Type && ppi.Level == Level;
        }

        public override int GetHashCode()
        {
            // Type is shifted into the upper 16 bits and Level added, for example Type 2 and Level
            // 3 give 131075; equal Type and Level always give equal hashes, matching Equals.
            return ((int)Type << 16) + (int)Level;
        }
    }

    public abstract class SampleInfo : DocObject
    {
        static readonly ISampleMapping mapping = new SqlSampleMapping();

        public static bool sampleExists(long id, long ver, bool forBook)
        {
            return mapping.sampleExists(id, ver, forBook);
        }


        /// <summary>
        /// Raises OnSampleRemoved only when a handler is attached.
        /// </summary>
        internal static void FireSampleRemovedEvent(VersionInfo issue)
        {
            if (OnSampleRemoved != null)
                OnSampleRemoved(issue);
        }
        public static event Action<VersionInfo> OnSampleRemoved;

        public static void delete(long id, long ver, bool forBook)
        {
            mapping.delete(id, ver, forBook);
        }

        public static SampleInfo getByVersionId(long id)
        {
            return mapping.getByVersionId(id);
        }

        public static int GetCount()
        {
            return mapping.GetCount();
        }

        public virtual long DocId { get; protected set; }
        public virtual long VersionId { get; protected set; }

		public virtual long FullBookId { get; set; }
		public virtual long FullBookVersion { get; set; }
    }

    public abstract class SynchronizationInfo : DocObject
    {
        static readonly ISynchronizationMapping mapping = new SqlSynchronizationMapping();

        public static SynchronizationInfo getLastSyncInfo()
        {
            return mapping.getLastSyncInfo();
        }

        public int Id { get; protected set; }
        public virtual DateTime Date { get; set; }
        public virtual List<SyncItemInfo> Items { get; protected set; }

        protected SynchronizationInfo()
        {
            // Starts with an empty item list, so Items is not null on a new instance.
            Items = new List<SyncItemInfo>();
        }
    }

    public abstract class SyncItemInfo : DocObject
    {
        public virtual int Id { get; protected set; }
        public virtual SyncItemStatus Status { get; set; }
        public virtual SyncItemType ItemType { get; set; }
        public virtual long ItemId { get; set; }
        public virtual int DownloadSize { get; set; }
        public virtual long CurrentVersion { get; set; }
        public virtual long? PreviousVersion { get; set; }
        public virtual string ErrorMessage { get; set; }
        public virtual int SynchronizationId { get; set; }
        public virtual long? CurrVersionId { get; set; }

        protected SyncItemInfo()
        {
            // Id stays -1 until a subclass sets it.
            Id = -1;
        }

        public VersionInfo DocumentVersion
        {
            get
            {
                // Treats ItemId as the document id and CurrentVersion as the version number, and
                // looks the version up again on each access.
                return VersionInfo.getVersionInfo(ItemId, CurrentVersion);
            }
        }
    }

    /// <summary>
    /// Provides preliminary statistics about reading for today and the last 8 days.
    /// </summary>
    class TimeStatsCache
    {
        /// <summary>
        /// Source of every aggregate below, which are overwritten as a group by EnsureAvgsLoaded.
        /// </summary>
        private readonly IStatsCacheRetriever db;
        private double wordTimeProduct ;
        private double timeSum ;
        private double timeWeighted ;
        private double todaysSeconds ;
        private double todaysWords;

        /// <summary>
        /// Serialises each reload with the reads that follow it, so a caller never sees values from
        /// two different loads.
        /// </summary>
        private readonly object avgLock = new object();

        internal TimeStatsCache(IStatsCacheRetriever retriever)
        {
            if (retriever == null)
            {
                throw new ArgumentNullException("retriever");
            }
            db = retriever;
        }

        /// <summary>
        /// before must be at least 1. The method takes the calendar day that many days back from
        /// now in local time and asks for seconds read from 00:00:00 to 23:59:59 of that day; with
        /// before = 1 on a Wednesday afternoon the range is all of Tuesday.
        /// </summary>
        public int GetReadTimeDaysBefore(int before)
        {
            if (before < 1)
            {
                throw new ArgumentException("before");
            }
            DateTime now = DateTime.Now;
            DateTime from = now.Subtract(TimeSpan.FromDays(before)); 

            from = new DateTime(
                from.Year,
                from.Month,
                from.Day,
                0, 0, 0);
            DateTime to = new DateTime(
                from.Year,
                from.Month,
                from.Day,
                23, 59, 59);

            return db.GetReadSeconds(from, to);
        }

        /// <summary>
        /// Returns words read per minute calculated from last 8 days. Weighted by time spent on one day.
        /// </summary>
        public double GetAvgWordsPerMinute()
        {
            // Every call reloads from the retriever, so the result always reflects the current
            // data.
            lock(avgLock)
            {
                EnsureAvgsLoaded();

                //if no time period was read, return 0
                if (timeSum == 0) return 0;
                // For example wordTimeProduct 500 and timeWeighted 3000 give 500 * 60 / 3000 = 10
                // words per minute.
                return (wordTimeProduct * 60) / timeWeighted;
            }
        }

        public double GetAvgTimePerDay()
        {
            lock(avgLock)
            {
                EnsureAvgsLoaded();
                // Divides by a fixed 8 days whether or not each day had reading; 2400 seconds in
                // total gives 300 seconds a day.
                return timeSum / 8;
            }
        }

        public int GetLastWeekReadSeconds()
        {
            lock (avgLock)
            {
                EnsureAvgsLoaded();
                // The cast drops any fractional seconds.
                return (int)timeSum;
            }
        }

        /// <summary>
        /// Queries the retriever for the 8-day aggregates and for today's seconds and words, then
        /// logs them. It writes shared fields, so every caller here holds avgLock.
        /// </summary>
        private void EnsureAvgsLoaded()
        {
            
            db.GetAvgWordDataInLast8Days(out wordTimeProduct, out timeWeighted, out timeSum);
            db.GetTodayData(out todaysSeconds, out todaysWords);
            Log.Verbose(this, string.Format("TimeStatsCache.EnsureAvgsLoaded wordTimeProduct={0} timeWeighted={1} timeSum={2} todaysSeconds={3} todaysWords={4}",
                wordTimeProduct, timeWeighted, timeSum, todaysSeconds, todaysWords));
        }

        public int TodayReadTimeMinutes()
        {
            lock (avgLock)
            {
                EnsureAvgsLoaded();
                // Seconds are turned into whole minutes, truncated, so 150 seconds gives 2.
                return (int) (todaysSeconds/60);
            }
        }

        /// <summary>
        /// Reloads all aggregates under the lock.
        /// </summary>
        internal void UpdateTodayData(TimeStatsInfo ti)
        {
            lock (avgLock)
            {
                EnsureAvgsLoaded();
            }
        }

        /// <summary>
        /// Reloads all aggregates under the lock.
        /// </summary>
        internal void ClearCache()
        {
            lock(avgLock)
            {
                EnsureAvgsLoaded();
            }
        }
    }
}

/*
 * Each factory method maps a document-layer request to its Sql-prefixed class and passes its
 * arguments straight to that class's constructor. Callers holding an IDocObjectsFactory therefore
 * get a new instance on every call, since nothing is cached or shared.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Creates the SQLite-backed kind of each document layer object.
    /// </summary>
    internal class SqlObjectsFactory : IDocObjectsFactory
    {                
        /// <summary>
        /// The internal constructor keeps creation within this assembly, and the factory holds no
        /// state.
        /// </summary>
        internal SqlObjectsFactory()
        {
        }

        #region Implementation of IDocObjectsFactory

        public VersionInfo CreateVersionInfo()
        {
            return new SqlVersionInfo();
        }

        public DllInfo CreateDllInfo()
        {
            return new SqlDllInfo();
        }

        /// <summary>
        /// Only the id is supplied here, unlike the reader-based constructor that
        /// SqlDocumentMapping uses for rows.
        /// </summary>
        public DocumentInfo CreateDocumentInfo(long id)
        {
            return new SqlDocumentInfo(id);
        }

        public PluginInfo CreatePluginInfo(long id, string name)
        {
            return new SqlPluginInfo(id, name);
        }

        public PluginPermissionInfo CreatePluginPermissionInfo()
        {
            return new SqlPluginPermissionInfo();
        }

        public SampleInfo CreateSampleInfo(long verId, long docId)
        {
            return new SqlSampleInfo(verId, docId);
        }

        public SynchronizationInfo CreateSynchronizationInfo()
        {
            return new SqlSynchronizationInfo();
        }

        public SyncItemInfo CreateSyncItemInfo()
        {
            return new SqlSyncItemInfo();
        }

        /// <summary>
        /// Only the version id is kept, not the version object.
        /// </summary>
        public TimeStatsInfo CreateTimeStatsInfo(DateTime start, VersionInfo ver)
        {
            // ver must not be null, because its Id is read directly.
            return new SqlTimeStatsInfo(start, ver.Id);
        }

        public UserFileInfo CreateUserFileInfo()
        {
            return new SqlUserFileInfo();
        }

        public CatalogueVersionInfo CreateCatalogueVersionInfo(DetailedItemResponse item, string url)
        {
            // The catalogue item and url are passed on as given, with no checks here.
            return new SqlCatalogueVersionInfo(item, url);
        }

        #endregion
    }
}

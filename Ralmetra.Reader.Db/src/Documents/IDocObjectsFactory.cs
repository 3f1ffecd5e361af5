/*
 * Factory for the document-layer info objects, so callers create versions, documents, plugins,
 * samples, sync and stats records without naming a concrete storage type. Some need ids or source
 * data; a catalogue version is built from a DetailedItemResponse and a url.
 */
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;

namespace Ralmetra.Reader.Db.Documents
{
    internal interface IDocObjectsFactory
    {
        VersionInfo CreateVersionInfo();
        DllInfo CreateDllInfo();
        DocumentInfo CreateDocumentInfo(long id);
        PluginInfo CreatePluginInfo(long id, string name);
        PluginPermissionInfo CreatePluginPermissionInfo();
        SampleInfo CreateSampleInfo(long verId, long docId);
        SynchronizationInfo CreateSynchronizationInfo();
        SyncItemInfo CreateSyncItemInfo();
        TimeStatsInfo CreateTimeStatsInfo(System.DateTime start, VersionInfo ver);
        UserFileInfo CreateUserFileInfo();
        CatalogueVersionInfo CreateCatalogueVersionInfo( DetailedItemResponse item, string url );
    }
}

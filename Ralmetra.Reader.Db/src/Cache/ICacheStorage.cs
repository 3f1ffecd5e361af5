/*
 * Declares the bulk reads a cache loads from storage: all documents, all versions, content grouped
 * by version, and shelf assignments.
 */
using System.Collections.Generic;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Cache
{
    interface ICacheStorage
    {
        List<DocumentInfo> getAllDocuments();

        List<VersionInfo> getAllVersions();

        Dictionary<VersionInfo, List<ContentInfo>> getAllContent(IEnumerable<VersionInfo> vers);

        List<ContentInfo> getAllContent(VersionInfo ver);

        List<ShelfItem> getShelfItems();        
    }
}

/*
 * Storage access for document records by id, with lists of custom documents and platform
 * extensions, and an auto-update flag set either for all documents or for a given id list.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents
{
    internal interface IDocumentInfoMapping
    {
        DocumentInfo getById(long id);
        bool exists(long id);
        void delete(long id);

        List<DocumentInfo> AllCustom { get; }
        List<DocumentInfo> PlatformExtensions { get; }

        void setAutoUpdateAll(bool autoUpdate);
        bool IsAutoUpdateAll { get; }
        void setAutoUpdateForGiven(List<long> idsToSet);
    }
}

using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems
{
    /// <summary>
    /// Lookups of underscores: all, by id or guid, of a document or version, or of one page range.
    /// </summary>
    public interface IUnderscoreMapping
    {
        List<IUnderscore> All { get; }
        IUnderscore getById(long id);
        IUnderscore getByGuid(string guid);
        List<IUnderscore> getFromPage(DocumentInfo doc, long pageStart, long pageSize);
        List<IUnderscore> getFromPage(VersionInfo ver, long pageStart, long pageSize);
        List<IUnderscore> getDocumentUnderscores(DocumentInfo doc);
        List<IUnderscore> getDocumentVersionUnderscores(VersionInfo ver);
        void delete(long id);
    }
}

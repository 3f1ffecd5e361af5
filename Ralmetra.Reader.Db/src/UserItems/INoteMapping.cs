/*
 * Declares the note store: all notes, lookup by id or guid, deletion by guid and clearing of
 * locally removed notes. Sync goes through Modified and setUpToDate, either for a guid list or for
 * one guid.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems
{
    public interface INoteMapping
    {
        void clearLocallyRemoved();
        IEnumerable<INote> GetAll();
        INote GetById(long id);
        INote getByGuid(string guid);
        void Delete(string guid);
        List<INote> Modified { get; }
        void setUpToDate(List<string> goodGuids, System.DateTime now);
        void setUpToDate(string guid, System.DateTime now);
    }
}

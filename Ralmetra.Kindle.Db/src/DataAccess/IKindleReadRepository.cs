/*
 * Reads one persisted item type by its local Guid; a missing item comes back as None, not null.
 */
using System;
using Ralmetra.Kindle.Db.Models;
using Optional;

namespace Ralmetra.Kindle.Db.DataAccess
{
    public interface IKindleReadRepository<T> : IKindleRealmRepository where T : IKindlePersistedItem
    {
        Option<T> GetById(Guid localId);
    }
}

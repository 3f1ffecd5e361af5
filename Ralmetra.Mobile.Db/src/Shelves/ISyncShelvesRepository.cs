using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.DataAccess;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// What the shelves sync reads and writes: local changes out, server changes in.
    /// </summary>
    public interface ISyncShelvesRepository : IRealmRepository
    {
        IEnumerable<IShelf> GetAllModifiedShelves();

        bool UpdateLocalShelves(IEnumerable<IGrouping<string, long>> shelvesToUpdate);

        void ImportRemoteShelveUpdates(IEnumerable<ShelfSyncItem> items);

        void SetShelvesUpToDate(DateTimeOffset syncTime, IEnumerable<string> shelvesToRemove, DateTimeOffset readTime);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using Ralmetra.Mobile.Db.DataAccess;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// Reads the stored shelves (collections).
    /// </summary>
    public interface IShelfRepository : IRealmRepository
    {
        IEnumerable<IShelf> GetAllVisibleShelves();

        Option<IShelf> GetShelfByName(string shelfName);

        IQueryable<IShelf> GetAllShelves();

        Option<IShelf> GetShelfById(Guid shelfId);

        bool ShelfWithNameExist(string collectionName);
    }
}

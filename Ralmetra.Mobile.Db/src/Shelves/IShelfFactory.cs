using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// Builds the shelves to store from shelf sync data.
    /// </summary>
    public interface IShelfFactory
    {
        IEnumerable<IShelf> CreateShelvesToStore(IEnumerable<ShelfSyncItem> shelves, IEnumerable<IPublication> publications);
    }
}

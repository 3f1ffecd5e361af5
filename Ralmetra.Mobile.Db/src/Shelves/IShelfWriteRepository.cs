using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// Changes the shelves (collections) the user makes on the device.
    /// </summary>
    public interface IShelfWriteRepository : IRealmRepository
    {
        void AddPublicationToShelves(IPublication publication, IEnumerable<IShelf> shelves);

        void AddPublicationToShelf(IPublication publication, IShelf shelf, bool publish = true);

        void RemovePublicationFromShelf(IPublication publication, IShelf shelf, bool publish = true);

        Guid AddShelf(string shelfName);

        void Rename(Guid localId, string newName);

        void MarkAsRemoved(Guid localId);

        void RevertRemovingCollection(Guid collectionId);

        void Clear();
    }
}

/*
 * Turns sync items into new, unmanaged Shelf objects, attaching each publication whose remote id
 * appears among a shelf's items.
 */
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Publications.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Db.Shelves
{
    public class ShelfFactory : IShelfFactory
    {
        private static readonly Lazy<IShelfFactory> Lazy = new Lazy<IShelfFactory>(() => new ShelfFactory());
        public static IShelfFactory Instance => Lazy.Value;

        private ShelfFactory()
        { }

        public IEnumerable<IShelf> CreateShelvesToStore(IEnumerable<ShelfSyncItem> shelves, IEnumerable<IPublication> publications)
        {
            if (shelves == null)
            {
                throw new ArgumentNullException(nameof(shelves));
            }

            if (publications == null)
            {
                throw new ArgumentNullException(nameof(publications));
            }

            // If two publications share a RemoteId, ToDictionary throws ArgumentException.
            Dictionary<long, IPublication> lookups = publications.ToDictionary(x => x.RemoteId);
            List<Shelf> result = new List<Shelf>();

            foreach (ShelfSyncItem shelf in shelves)
            {
                // A new shelf keeps its defaults: a fresh LocalIdValue, EditTime 1 and no sync
                // time or sync name.
                var shelfEntity = new Shelf
                {
                    Name = shelf.UniqueName
                };

                foreach (BookSyncId bookId in shelf.Items)
                {
                    // Item ids with no matching publication are skipped without error.
                    if (lookups.ContainsKey(bookId.Id))
                    {
                        shelfEntity.PublicationList.Add((Publication)lookups[bookId.Id]);
                    }
                }

                result.Add(shelfEntity);
            }

            return result;
        }
    }
}

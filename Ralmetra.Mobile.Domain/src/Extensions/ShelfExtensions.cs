/*
 * Shelf helpers: membership is checked through the publication's IsOnShelf with the shelf's local
 * id, and visible publications exclude text-to-speech and trashed items.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Shelves;

namespace Ralmetra.Mobile.Domain.Extensions
{
    public static class ShelfExtensions
    {
        public static bool IsPublicationOnShelf(this IShelf shelf, IPublication publication) =>
            publication.IsOnShelf(shelf.LocalId);

        public static IEnumerable<IPublication> VisiblePublications(this IShelf shelf) => shelf.Publications
            .Where(x => !x.IsTts && !x.IsTrashed);
    }
}

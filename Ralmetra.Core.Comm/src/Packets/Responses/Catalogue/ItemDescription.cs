/*
 * Holds one catalogue entry as ItemResponse reads and writes it: id, version, cover URL, title,
 * author, description, price and currency. It has no serialization code of its own.
 */
using System;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.ItemDescriptionNew" /> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.ItemDescriptionNew")]
    public class ItemDescription : AbstractCatalogueResponse
    {
        #region Properties

        public long Id { get; set; }

        public string CoverUrl { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Price is kept as text, and is written and measured as a string.
        /// </summary>
        public string Price { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// Version of latest Ebook document
        /// </summary>
        public long Version { get; set; }

        #endregion //Properties
    }
}

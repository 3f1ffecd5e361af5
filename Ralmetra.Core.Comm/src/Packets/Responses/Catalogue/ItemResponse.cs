/*
 * Carries a page of catalogue entries plus a separate total count. ToStream writes the total, the
 * number of entries in the list, and then for each entry two longs followed by six strings; the
 * reader constructor reads the same order and fills the list. Length adds up those bytes and must
 * change whenever the entry layout does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.ItemResponseNew" /> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.ItemResponseNew")]
    public class ItemResponse : AbstractCatalogueResponse
    {
        #region Fields

        private readonly List<ItemDescription> items = new List<ItemDescription>();

        #endregion

        #region Properties

        /// <summary>
        /// Returns a copy, so later calls to add or clear do not change an array already handed
        /// out.
        /// </summary>
        public ItemDescription[] Items
        {
            get
            {
                return items.ToArray();
            }
        }

        /// <summary>
        /// Set by the caller and written as it is; it is not checked against the number of entries
        /// actually held.
        /// </summary>
        public int TotalItemCount { get; set; }

        public int ItemCount
        {
            get
            {
                return items.Count;
            }
        }

        #endregion

        #region Methods

        public void add(ItemDescription item)
        {
            items.Add(item);
        }

        public void clear()
        {
            items.Clear();
        }

        #endregion

        #region Using

        public override uint Length
        {
            get
            {
                int itemsLength = 0;
                foreach (ItemDescription item in items)
                {
                    itemsLength += getItemLength(item);
                }
                // Example: two entries, each with 100 bytes of strings, give 8 + 2 * (100 + 16) =
                // 240.
                return (uint) (8 /* total + count*/ + itemsLength);
            }

            protected set
            {
                base.Length = value;
            }
        }

        #endregion //Using

        #region Ctor

        public ItemResponse()
        {
            Type = 0x806;
        }

        /// <summary>
        /// The count read here only drives the loop; ItemCount afterwards comes from the list.
        /// </summary>
        public ItemResponse(BinaryReader reader)
        {
            TotalItemCount = reader.ReadInt32();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Fields are read in wire order, with id and version before the strings, which is
                // not the order the properties are declared in ItemDescription.
                ItemDescription item = new ItemDescription();
                item.Id = reader.ReadInt64();
                item.Version = reader.ReadInt64();
                item.CoverUrl = ReadString(reader);
                item.Title = ReadString(reader);
                item.Author = ReadString(reader);
                item.Description = ReadString(reader);
                item.Price = ReadString(reader);
                item.Currency = ReadString(reader);

                items.Add(item);
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            //write header
            base.ToStream(writer);

            //write
            writer.Write(TotalItemCount);
            writer.Write(ItemCount);
            foreach (ItemDescription item in items)
            {
                writer.Write(item.Id);
                writer.Write(item.Version);
                writeString(writer, item.CoverUrl);
                writeString(writer, item.Title);
                writeString(writer, item.Author);
                writeString(writer, item.Description);
                writeString(writer, item.Price);
                writeString(writer, item.Currency);
            }

            writer.Flush();
        }

        #endregion //Ctor

        #region Auxiliary methods

        /// <summary>
        /// Size of one entry: the six strings ToStream writes, plus the two longs.
        /// </summary>
        protected int getItemLength(ItemDescription desc)
        {
            return getStringLength(desc.CoverUrl)
                   + getStringLength(desc.Title)
                   + getStringLength(desc.Author)
                   + getStringLength(desc.Description)
                   + getStringLength(desc.Price)
                   + getStringLength(desc.Currency)
                   + 16; // 2 * sizeof(long)
        }

        #endregion //Auxiliary methods
    }
}

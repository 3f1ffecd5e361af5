/*
 * Catalogue data objects whose properties read and write keyed values through the Put and Get
 * helpers inherited from ACatalogueNewResponse, using CatalogueData constants as keys.
 * ItemResponseNew keeps its items in a separate list and packs them into one binary ITEMS value
 * only when it is written to a stream. That value holds an Int32 count followed by the bytes of
 * each item. Reading reverses this: the base constructor reads the response's own values first,
 * and then the ITEMS blob is unpacked. Inside the blob, each ItemDescriptionNew reads its values
 * from one shared reader in turn.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
    /// <summary>
    /// One catalogue entry. Each property wraps exactly one CatalogueData key, so a new field needs
    /// a new key and a matching Put and Get pair.
    /// </summary>
    [Serializable]
    public class ItemDescriptionNew : ACatalogueNewResponse
    {
        public ItemDescriptionNew()
        {

        }

        /// <summary>
        /// Reads this item's values starting at the reader's current position. Items in an ITEMS
        /// blob sit back to back with no length prefix, so the next item starts where this one
        /// stops reading.
        /// </summary>
        internal ItemDescriptionNew(BinaryReader br)
        {
            DeserializeDictionary(br);
        }

        public long Id
        {
            set { PutLong(CatalogueData.SYN_ID, value); }
            get { return GetLong(CatalogueData.SYN_ID); }
        }
        /// <summary>
        /// CoverUrl and FallbackCoverUrl are separate keys, SYN_CDN_COVER_URL and SYN_COVER_URL.
        /// Nothing here picks between them.
        /// </summary>
        public string CoverUrl
        {
            set { PutString(CatalogueData.SYN_CDN_COVER_URL, value); }
            get { return GetString(CatalogueData.SYN_CDN_COVER_URL); }
        }
        public string FallbackCoverUrl
        {
            set { PutString(CatalogueData.SYN_COVER_URL, value); }
            get { return GetString(CatalogueData.SYN_COVER_URL); }
        }
        public string Title
        {
            set { PutString(CatalogueData.SYN_NAME, value); }
            get { return GetString(CatalogueData.SYN_NAME); }
        }
        public string Author
        {
            set { PutString(CatalogueData.SYN_AUTHOR, value); }
            get { return GetString(CatalogueData.SYN_AUTHOR); }
        }
        public string Description
        {
            set { PutString(CatalogueData.SYN_DESCRIPTION, value); }
            get { return GetString(CatalogueData.SYN_DESCRIPTION); }
        }
        /// <summary>
        /// A display string, kept apart from the numeric PriceGrossAmount and from Currency.
        /// </summary>
        public string Price
        {
            set { PutString(CatalogueData.SYN_PRICE_STRING, value); }
            get { return GetString(CatalogueData.SYN_PRICE_STRING); }
        }
        public string Currency
        {
            set { PutString(CatalogueData.CURRENCY, value); }
            get { return GetString(CatalogueData.CURRENCY); }
        }
        public long BookVersion
        {
            set { PutLong(CatalogueData.VERSION, value); }
            get { return GetLong(CatalogueData.VERSION); }
        }
        public long GenreId
        {
            set { PutLong(CatalogueData.GENRE_ID, value); }
            get { return GetLong(CatalogueData.GENRE_ID); }
        }
        public string GenreName
        {
            set { PutString(CatalogueData.GENRE_NAME, value); }
            get { return GetString(CatalogueData.GENRE_NAME); }
        }
        public string IssueName
        {
            set { PutString(CatalogueData.ISSUE_NAME, value); }
            get { return GetString(CatalogueData.ISSUE_NAME); }
        }
        public long SampleId
        {
            set { PutLong(CatalogueData.SAMPLE_ID, value); }
            get { return GetLong(CatalogueData.SAMPLE_ID); }
        }
        public bool IsUnlimited
        {
            set { PutBool(CatalogueData.IS_UNLIMITED, value); }
            get { return GetBool(CatalogueData.IS_UNLIMITED); }
        }
        public bool AdultsOnly
        {
            set { PutBool(CatalogueData.ADULT_ONLY, value); }
            get { return GetBool(CatalogueData.ADULT_ONLY); }
        }
        public bool HasLinkedAudio
        {
            set { PutBool(CatalogueData.HAS_LINKED_AUDIO, value); }
            get { return GetBool(CatalogueData.HAS_LINKED_AUDIO); }
        }
        public bool LinkedAudioIsArtificial
        {
            set { PutBool(CatalogueData.LINKED_AUDIO_ARTIFICIAL, value); }
            get { return GetBool(CatalogueData.LINKED_AUDIO_ARTIFICIAL); }
        }
        public bool LinkedAudioInUnlimited
        {
            set { PutBool(CatalogueData.LINKED_AUDIO_UNL, value); }
            get { return GetBool(CatalogueData.LINKED_AUDIO_UNL); }
        }
        public bool LinkedAudioInLibraryUnlimited
        {
            set { PutBool(CatalogueData.LINKED_AUDIO_IN_LIBRARY_UNLIMITED, value); }
            get { return GetBool(CatalogueData.LINKED_AUDIO_IN_LIBRARY_UNLIMITED); }
        }
        /// <summary>
        /// -1 stands for null. Assigning null stores -1, and the getter reads with -1 as its
        /// default, so an absent key also comes back as null. An actual id of -1 cannot be
        /// represented.
        /// </summary>
        public long? LinkedEbookId
        {
            set { PutLong((CatalogueData.LINKED_EBOOK_ID), value ?? -1); }
            get
            {
                var value = GetLong((int)CatalogueData.LINKED_EBOOK_ID, -1L);

                if (value == -1L)
                    return null;

                return value;
            }
        }
        public bool LinkedEbookUnl
        {
            set { PutBool(CatalogueData.LINKED_EBOOK_UNL, value); }
            get { return GetBool(CatalogueData.LINKED_EBOOK_UNL); }
        }

        public decimal PriceGrossAmount
        {
            set { PutDecimal(CatalogueData.PRICE_VALUE, value); }
            get { return GetDecimal(CatalogueData.PRICE_VALUE); }
        }

        /// <summary>
        /// Uses the same sentinel pattern as LinkedEbookId, with -1M. For example, storing null
        /// writes -1M and reading it back gives null, while 29.99M comes back unchanged.
        /// </summary>
        public decimal? LinkedAudioPriceGrossAmount
        {
            set { PutDecimal(CatalogueData.LINKED_AUDIO_PRICE_VALUE, value ?? -1M); }
            get
            {
                var value = GetDecimal((int)CatalogueData.LINKED_AUDIO_PRICE_VALUE, -1M);

                if (value == -1M)
                    return null;

                return value;
            }
        }

        /// <summary>
        /// Stored as a short and cast back to FileFormat on read.
        /// </summary>
        public FileFormat Format
        {
            set { PutShort(CatalogueData.FORMAT, (short)value); }
            get { return (FileFormat)GetShort(CatalogueData.FORMAT); }
        }

        public bool IsFreeOfCharge
        {
            set { PutBool(CatalogueData.IS_FREE_OF_CHARGE, value); }
            get { return GetBool(CatalogueData.IS_FREE_OF_CHARGE); }
        }

        public override string ToString()
        {
            return Title;
        }

    }

    /// <summary>
    /// A page of catalogue items. TotalItemCount covers the whole query, while ItemCount counts
    /// only the items held here, for example 20 of 135.
    /// </summary>
    public class ItemResponseNew : ACatalogueNewResponse
    {
        readonly List<ItemDescriptionNew> items = new List<ItemDescriptionNew>();

        public ItemResponseNew()
        {
            // Marks a response built locally with the CATALOGUE_NEW_LITE command type.
            Type = (short)Commands.CATALOGUE_NEW_LITE;
        }

        public ItemResponseNew(BinaryReader input)
            : base(input)
        {
            var data = GetBinary(CatalogueData.ITEMS);
                // A response without an ITEMS value leaves the list empty rather than failing.
                if (data != null)
                {
                    DeserializeItems(data);
                }
        }

        /// <summary>
        /// Items contained in response
        /// </summary>
        public ItemDescriptionNew[] Items
        {
            // Returns a new array each time, so changing it does not affect the response. Use Add
            // and Clear instead.
            get { return items.ToArray(); }
        }

        /// <summary>
        /// Total number of items for given query
        /// </summary>
        public int TotalItemCount
        {
            set { PutInt(CatalogueData.TOTAL_ITEMS, value); }
            get { return GetInt(CatalogueData.TOTAL_ITEMS); }
        }

        public int ItemCount
        {
            get { return items.Count; }
        }

        public void Add(ItemDescriptionNew item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// ITEMS is rebuilt from the current list on every call, so the effects of Add and Clear
        /// are picked up. It has to be stored before base.ToStream writes the keyed values.
        /// </summary>
        public override void ToStream(BinaryWriter writer)
        {
            var data = SerializeItems();
            PutBinary(CatalogueData.ITEMS, data);
            base.ToStream(writer);
        }

        /// <summary>
        /// Layout for two items: 4 bytes of count, then the first item's bytes, then the second's.
        /// BinaryWriter.Write(byte[]) writes the raw bytes without a length prefix.
        /// </summary>
        private byte[] SerializeItems()
        {
            using (var mem = new MemoryStream())
            using (var wr = new BinaryWriter(mem))
            {
                var itemsCount = items.Count;

                wr.Write(itemsCount);

                foreach (var item in items)
                {
                    var itemData = item.ToByteArray();
                    wr.Write(itemData);
                }

                return mem.ToArray();
            }
        }

        /// <summary>
        /// Mirrors SerializeItems. The count read first decides how many items are built from the
        /// same reader, so a count of 0 yields an empty list.
        /// </summary>
        private void DeserializeItems(byte[] data)
        {
            using (var mem = new MemoryStream(data))
            using (var br = new BinaryReader(mem))
            {
                var itemsCount = br.ReadInt32();

                for (var i = 0; i < itemsCount; i++)
                {
                    var item = new ItemDescriptionNew(br);
                    items.Add(item);
                }
            }
        }
    }
    /// <summary>
    /// A subscription offer with months, issues, price strings, id and points, stored under SUB_
    /// keys using the same keyed pattern as ItemDescriptionNew.
    /// </summary>
    [Serializable]
    public class SubscriptionDataNew : ACatalogueNewResponse
    {
        public SubscriptionDataNew()
        {

        }

        /// <summary>
        /// Like ItemDescriptionNew, reads its values from the reader's current position.
        /// </summary>
        public SubscriptionDataNew(BinaryReader br)
        {
            DeserializeDictionary(br);
        }

        public int NumberOfMonths
        {
            set { PutInt(CatalogueData.SUB_MONTHS, value); }
            get { return GetInt(CatalogueData.SUB_MONTHS); }
        }
        public int NumberOfIssues
        {
            set { PutInt(CatalogueData.SUB_ISSUES, value); }
            get { return GetInt(CatalogueData.SUB_ISSUES); }
        }
        public string Price
        {
            set { PutString(CatalogueData.SUB_PRICE_STRING, value); }
            get { return GetString(CatalogueData.SUB_PRICE_STRING); }
        }
        public long Id
        {
            set { PutLong(CatalogueData.SUB_ID, value); }
            get { return GetLong(CatalogueData.SUB_ID); }
        }

        public int PointsToEarn
        {
            set { PutInt(CatalogueData.SUB_POINTS, value); }
            get { return GetInt(CatalogueData.SUB_POINTS); }
        }
        public string MinPriceString
        {
            set { PutString(CatalogueData.SUB_MIN_PRICE_STRING, value); }
            get { return GetString(CatalogueData.SUB_MIN_PRICE_STRING); }
        }
    }
}

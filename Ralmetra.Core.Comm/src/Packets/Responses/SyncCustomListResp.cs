/*
 * Holds three lists of sync item ids (import, export and unchanged) and writes them in that order,
 * each preceded by an Int16 count; the reader constructor consumes the same layout. Import items
 * can also carry a one-character type prefix. AddImportItem checks the protocol version and the
 * type, then prepends the prefix to the UTF-8 id. The GetEncodedImport methods pick import items
 * by that prefix and strip it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    public sealed class SyncCustomListResp: Packet
    {
        ///<summary>
        /// A response from server to sync operation
        /// Contains three lists of items. All items are listed with ID and timestamp of last change.
        /// Lists:
        ///  -    items that needs to be imported on tablet
        ///  -    items that needs to be exported to server
        ///  -    items that remain unchanged
        ///</summary>

        private readonly List<SyncItemId> importItems = new List<SyncItemId>();
        private readonly List<SyncItemId> exportItems = new List<SyncItemId>();
        private readonly List<SyncItemId> unchangedItems = new List<SyncItemId>();
        /// <summary>
        /// These one-character prefixes mark an id's type. GetEncodedItems compares them with the
        /// id's first byte, which works because each is a single ASCII byte in UTF-8.
        /// </summary>
        private const char BookmarkType = 'k';
        private const char QuoteType = 'q';
        public short ImportItemCount { get { return (short)importItems.Count; } }
        /// <summary>
        /// ToArray returns a new array, so changing it leaves the internal list as it was; the same
        /// holds for the other two arrays.
        /// </summary>
        public SyncItemId[] ImportItems { get { return importItems.ToArray(); } }
        public short ExportItemCount { get { return (short)exportItems.Count; } }
        public SyncItemId[] ExportItems { get { return exportItems.ToArray(); } }
        public short UnchangedItemsCount { get { return (short)unchangedItems.Count; } }
        public SyncItemId[] UnchangedItems { get { return unchangedItems.ToArray(); } }

        public override uint Length
        {
            get
            {
                // The six bytes cover the three Int16 counts that ToStream writes, and each item
                // adds its own Length. For example, one import item of length 20 and two empty
                // lists give 26.
                int length = 6;
                foreach (var item in importItems) length += item.Length;
                foreach (var item in exportItems) length += item.Length;
                foreach (var item in unchangedItems) length += item.Length;
                return (uint)length;
            }
        }

        ///<summary>
        /// Add an ID to the import list
        ///</summary>
        public void addImportItem(SyncItemId id)
        {
            importItems.Add(id);
        }

        ///<summary>
        /// Add an ID to the export list
        ///</summary>
        public void addExportItem(SyncItemId id)
        {
            exportItems.Add(id);
        }

        ///<summary>
        /// Add an ID to the unchanged list
        ///</summary>
        public void addUnchangedItem(SyncItemId id)
        {
            unchangedItems.Add(id);
        }
        
        public SyncCustomListResp()
        {
            Type = (short)Commands.SYNC_LIST_REQ_OK;
        }

        public SyncCustomListResp(BinaryReader reader)
        {
            // The lists must be read in the same order ToStream writes them. A zero or negative
            // count reads no items.
            int count = reader.ReadInt16();
            readList(importItems, count, reader);
            count = reader.ReadInt16();
            readList(exportItems, count, reader);
            count = reader.ReadInt16();
            readList(unchangedItems, count, reader);
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(ImportItemCount);
            writeList(importItems, writer);
            writer.Write(ExportItemCount);
            writeList(exportItems, writer);
            writer.Write(UnchangedItemsCount);
            writeList(unchangedItems, writer);
        }

        /// <summary>
        /// Decodes the first IdLength bytes of the id as UTF-8, prepends the type character and
        /// re-encodes, keeping the timestamp. For example, id bytes spelling "123" as a quote
        /// become "q123".
        /// </summary>
        private SyncItemId EncodeType(SyncItemId original, CustomSyncType idType)
        {
            var s = System.Text.Encoding.UTF8.GetString(original.Id, 0, (int)original.IdLength);
            switch (idType)
            {
                case CustomSyncType.Quote:
                    s = QuoteType + s;
                    break;
                case CustomSyncType.Bookmark:
                    s = BookmarkType + s;
                    break;
                // Reached only when the method is called without ValidateTypeItem, which already
                // rejects every other type.
                default:
                    throw new InvalidOperationException(string.Format("cannot encode custom sync type {0}", idType));
            }
            return new SyncItemId(System.Text.Encoding.UTF8.GetBytes(s), original.TimeStamp);
        }
        
        private void ValidateTypeItem(CustomSyncType idType)
        {
            // Typed items need protocol VERSION_16_RALMETRA_3 or newer, so this check runs before
            // any encoding.
            if (PacketVersion < Versions.VERSION_16_RALMETRA_3)
                throw new InvalidOperationException(
                    $"must use at least {Versions.VERSION_16_RALMETRA_3} protocol " +
                    "version to use this method");

            // Only Quote and Bookmark pass; every other type falls through to the exception below.
            switch (idType)
            {
                case CustomSyncType.Quote:
                case CustomSyncType.Bookmark:
                    return;
            }

            throw new ArgumentOutOfRangeException(nameof(idType), idType, @"not supported in this context");
        }

        /// <summary>
        /// Unlike addImportItem, this stores a prefixed copy of the id. The checks run first, so a
        /// rejected call adds nothing to the list.
        /// </summary>
        public void AddImportItem(SyncItemId id, CustomSyncType idType)
        {
            ValidateTypeItem(idType);
            var item = EncodeType(id, idType);
            addImportItem(item);
        }

        private List<SyncItemId> GetEncodedItems(SyncItemId[] all, char itemType)
        {
            // Items with a null or empty id are skipped. Matching items lose their first byte, so
            // a stored "k55" comes back as "55" with the same timestamp.
            var result =
                all.Where(i => i.Id != null && i.Id.Length > 0 && i.Id[0] == (byte) itemType)
                    .Select(
                        i =>
                            new SyncItemId(
                                i.Id.Skip(1).ToArray(),
                                i.TimeStamp
                            ));

            return result.ToList();
        }

        public List<SyncItemId> GetEncodedImportBookmarks()
        {
            // Returns new SyncItemId objects with the prefix removed; the stored import list keeps
            // its prefixed ids.
            return GetEncodedItems(ImportItems, BookmarkType);
        }

        public List<SyncItemId> GetEncodedImportQuotes()
        {
            return GetEncodedItems(ImportItems, QuoteType);
        }

        /// <summary>
        /// Each SyncItemId constructor consumes its own bytes from the reader, so count must match
        /// exactly what the writer produced or the following lists are misread.
        /// </summary>
        private void readList(List<SyncItemId> list, int count, BinaryReader reader)
        {
            for (int i = 0; i < count; i++)
            {
                var item = new SyncItemId(reader);
                list.Add(item);
            }
        }

        private void writeList(List<SyncItemId> list, BinaryWriter writer)
        {
            foreach (var item in list)
            {
                item.toStream(writer);
            }
        }
    }
}

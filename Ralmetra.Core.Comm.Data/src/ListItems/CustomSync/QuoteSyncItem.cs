/*
 * Quote sync item that extends the bookmark payload with the quoted text and is tagged as
 * CustomSyncType.QUOTE. Reads and writes call the bookmark base first and add Text only when the
 * item is not removed, and DataLength counts the same bytes. The colour is stored in the base
 * dictionary under key 0 and falls back to a fixed default when that entry is absent.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class QuoteSyncItem : BookmarkSyncItem
    {
        public string Text { get; set; }
        /// <summary>
        /// BookmarkName always returns null and ignores any assignment.
        /// </summary>
        public override string BookmarkName { get => null; set { } }

        const string DefaultQuoteColor = "#02A276";
        enum QuoteDictFileds
        {
            Color = 0
        }
        public string Color {
            get { return GetString((int) QuoteDictFileds.Color) ?? DefaultQuoteColor; }
            set { PutString((int) QuoteDictFileds.Color, value); }
        }

        public QuoteSyncItem(string guid, bool supportDictionaryInSyncItems = true) : base(guid, supportDictionaryInSyncItems)
        {
            Type = CustomSyncType.QUOTE;
        }

        public QuoteSyncItem(SyncItemId id, bool supportDictionaryInSyncItems = true) : base(id, supportDictionaryInSyncItems)
        {
            Type = CustomSyncType.QUOTE;

        }

        protected internal QuoteSyncItem(BinaryReader reader, bool supportDictionaryInSyncItems = true) : base(reader, supportDictionaryInSyncItems)
        {
            Type = CustomSyncType.QUOTE;
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            base.readSubclassData(reader);
            if (Removed) return;
            Text = readString(reader);
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            base.writeSubclassData(writer);
            if (Removed) return;
            writeString(writer,Text);
        }



        protected override int DataLength
        {
            get
            {
                // When removed, the size is 1 byte plus DictionaryDataLength with no text;
                // otherwise it is the base length plus the encoded Text.
                return Removed ? 1 + DictionaryDataLength : base.DataLength + getEncodedStringLength(Text);
            }
        }
    }
}

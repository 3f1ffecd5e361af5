/*
 * Note sync item with a text and a title, tagged as CustomSyncType.NOTE by every constructor, with
 * dictionary support passed to the base as false. Its payload is a removed flag followed by the
 * two strings only when the item is not removed. DataLength mirrors that layout: 1 byte when
 * removed, otherwise 1 plus each string's encoded length.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class NoteSyncItem : AbstractGuidSyncItem
    {
        public string Text { get; set; }
        public string Title { get; set; }

        public NoteSyncItem(string guid) : base(guid, false)
        {
            Type = CustomSyncType.NOTE;
        }

        public NoteSyncItem(SyncItemId id) : base(id, false)
        {
            Type = CustomSyncType.NOTE;
        }

        protected internal NoteSyncItem(BinaryReader reader) : base(reader, false)
        {
            Type = CustomSyncType.NOTE;
        }

        protected override void readSubclassData(BinaryReader reader)
        {
            Removed = reader.ReadBoolean();
            // A removed note stops after the flag, so Text and Title stay unset.
            if (Removed) return;
            Text = readString(reader);
            Title = readString(reader);
        }

        protected override void writeSubclassData(BinaryWriter writer)
        {
            writer.Write(Removed);
            if (Removed) return;
            writeString(writer,Text);
            writeString(writer, Title);
        }

        protected override int DataLength
        {
            get
            {
                return Removed ? 1 : 1 + getEncodedStringLength(Text) + getEncodedStringLength(Title);
            }
        }
    }
}

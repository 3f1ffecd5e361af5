/*
 * Carries two arrays of item ids, trashed and restored. Each is packed by Utils.PackArray into one
 * binary dictionary entry under its own key and read back with Utils.UnpackArray.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    public sealed class TrashSyncResponse : AbstractDictionaryPacket
    {
        /// <summary>
        /// The ushort values 0 and 1 serve as the dictionary keys, so reordering these members
        /// changes which key each array is stored under.
        /// </summary>
        enum TrashSyncFields : ushort
        {
            NewTrashedItems,
            NewRestoredItems
        }

        public long[] TrashedItemIds
        {
            get { return Utils.UnpackArray(GetItem((ushort)TrashSyncFields.NewTrashedItems)); }
            set { PutItem((ushort)TrashSyncFields.NewTrashedItems, Utils.PackArray(value)); }
        }

        public long[] RestoredItemIds
        {
            get { return Utils.UnpackArray(GetItem((ushort)TrashSyncFields.NewRestoredItems)); }
            set { PutItem((ushort)TrashSyncFields.NewRestoredItems, Utils.PackArray(value)); }
        }

        public TrashSyncResponse()
        {
            Type = (short)Enums.Commands.TRASH_SYNC_OK;
        }

        internal TrashSyncResponse(BinaryReader reader)
            : base(reader)
        {
        }
    }
}

/*
 * Sends a session's trash changes as a dictionary packet: the session id, the ids of newly trashed
 * items and the ids of newly restored items. Each id array is packed into bytes with
 * Utils.PackArray and read back with Utils.UnpackArray. A packet read from a stream gets its
 * entries from the base constructor.
 */
using Ralmetra.Core.Comm.Packets.Requests;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests.Trash
{
	public sealed class TrashSyncRequest : AbstractDictionaryPacket, ISessionRequest
	{
		/// <summary>
		/// Keys 0 to 2, used by the properties below.
		/// </summary>
		private enum TrashSyncFields : ushort
		{
			SessionId,
			NewTrashedItems,
			NewRestoredItems
		}
		public long[] TrashedItemIds
		{
			get
			{
				// Unpacked from the stored bytes on every read.
				return Utils.UnpackArray(base.GetItem((ushort)TrashSyncFields.NewTrashedItems));
			}
			set
			{
				base.PutItem((ushort)TrashSyncFields.NewTrashedItems, Utils.PackArray(value));
			}
		}
		public long[] RestoredItemIds
		{
			get
			{
				return Utils.UnpackArray(base.GetItem((ushort)TrashSyncFields.NewRestoredItems));
			}
			set
			{
				base.PutItem((ushort)TrashSyncFields.NewRestoredItems, Utils.PackArray(value));
			}
		}
		public string SessionId
		{
			get
			{
				return base.GetString((ushort)TrashSyncFields.SessionId);
			}
			set
			{
				base.PutString((ushort)TrashSyncFields.SessionId, value);
			}
		}
		public TrashSyncRequest()
		{
			this.Type = (short)Enums.Commands.TRASH_SYNC_REQ;
		}
		internal TrashSyncRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

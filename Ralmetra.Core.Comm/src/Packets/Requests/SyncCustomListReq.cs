/*
 * Asks to sync a list of custom items of one type. It sends the session id, a type byte, a 16-bit
 * item count and each item's own encoding. The type byte can also carry two markers: the value 255
 * means a single-import request, and the AutoreSyncFlag bit means an auto-sync request. The reader
 * constructor splits these markers into the two flags and the plain type, and ToStream folds them
 * back in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class SyncCustomListReq : AbstractAuthRequest
	{
		public CustomSyncType ItemType
		{
			get;
			set;
		}
		public short ItemCount
		{
			get
			{
				return (short)this.items.Count;
			}
		}
		public SyncItemId[] Items
		{
			get
			{
				return this.items.ToArray();
			}
		}
		public bool IsAutoSyncRequest
		{
			get;
			set;
		}
		public bool IsImportSingleRequest
		{
			get;
			set;
		}
		public bool IsTextItemsImportRequest
		{
			get
			{
				return this.ItemType == CustomSyncType.TextItem;
			}
		}
		private List<SyncItemId> items = new List<SyncItemId>();
		public override uint Length
		{
			get
			{
				// 35 bytes of fixed content plus each item's own Length, so two items of 10 bytes
				// give 55.
				int length = 35;
				foreach (SyncItemId current in this.items)
				{
					length += current.Length;
				}
				return (uint)length;
			}
		}
		public SyncCustomListReq()
		{
			this.Type = (short)Enums.Commands.SYNC_LIST_REQ;
		}
		public SyncCustomListReq(BinaryReader reader)
		{
			this.items = new List<SyncItemId>();
			base.ReadSessionId(reader);
			this.ItemType = (CustomSyncType)reader.ReadByte();
			// 255 is read as a single import of Bookmarks.
			if (this.ItemType == (CustomSyncType)255)
			{
				this.IsImportSingleRequest = true;
				this.ItemType = CustomSyncType.Bookmarks;
			}
			// ANDs ItemType with AutoreSyncFlag. Any result other than Bookmarks marks an
			// auto-sync request, and the flag is stripped so ItemType holds the plain type.
			if ((this.ItemType & CustomSyncType.AutoreSyncFlag) != CustomSyncType.Bookmarks)
			{
				this.IsAutoSyncRequest = true;
				this.ItemType &= ~CustomSyncType.AutoreSyncFlag;
			}
			short count = reader.ReadInt16();
			for (int i = 0; i < count; i++)
			{
				SyncItemId item = new SyncItemId(reader);
				this.items.Add(item);
			}
		}
		public void addItem(SyncItemId id)
		{
			this.items.Add(id);
		}
		public void addRange(SyncItemId[] ids)
		{
			this.items.AddRange(ids);
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			CustomSyncType customSyncType = this.ItemType;
			if (this.IsAutoSyncRequest)
			{
				customSyncType |= CustomSyncType.AutoreSyncFlag;
			}
			if (this.IsImportSingleRequest)
			{
				// 255 replaces the whole byte, so a single-import request is sent without the
				// auto-sync flag.
				customSyncType = (CustomSyncType)255;
			}
			writer.Write((byte)customSyncType);
			// The count is taken from the list as a short.
			writer.Write(this.ItemCount);
			foreach (SyncItemId current in this.items)
			{
				current.toStream(writer);
			}
			writer.Flush();
		}
	}
}

/*
 * Builds and reads a logout confirmation: a session id, a 16-bit item count and a list of
 * publication ids, each written as document id then version. Items are gathered through addItems.
 * ToStream writes the base header, session id, count and items in that order, and the reader
 * constructor expects the same order after the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
    [Obsolete("Please use `LogoutRequestNew` instead.")]
	public class LogoutConfirmRequest : AbstractAuthRequest
	{
		private readonly List<PublicationId> confirmed = new List<PublicationId>();
		public override uint Length
		{
			get
			{
				// Each item is two Int64 values, or 16 bytes, so three items give 34 + 48 = 82.
				return (uint)(34 + this.ItemCount * 16);
			}
			protected set
			{
				base.Length = value;
			}
		}
		public PublicationId[] ConfirmedItems
		{
			get
			{
				// ToArray returns a new array, so edits to it do not reach the packet's list.
				return this.confirmed.ToArray();
			}
		}
		public int ItemCount
		{
			get
			{
				return this.confirmed.Count;
			}
		}
		public LogoutConfirmRequest()
		{
			base.Type = (short)Enums.Commands.LOGOUT_CONFIRM;
		}
		internal LogoutConfirmRequest(BinaryReader reader)
		{
			base.ReadSessionId(reader);
			// A zero or negative count reads no items.
			int count = reader.ReadInt16();
			for (int i = 0; i < count; i++)
			{
				PublicationId publicationId = new PublicationId
				{
					DocumentId = reader.ReadInt64(),
					Version = reader.ReadInt64()
				};
				this.confirmed.Add(publicationId);
			}
		}
		public void addItems(List<PublicationId> items)
		{
			this.confirmed.AddRange(items);
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write((short)this.ItemCount);
			foreach (PublicationId current in this.confirmed)
			{
				writer.Write(current.DocumentId);
				writer.Write(current.Version);
			}
		}
	}
}

/*
 * Lists plugins for a client by sending its core and updater versions, a 16-bit filter count and a
 * raw block of filter bytes. The fixed part is 18 bytes (8 + 8 + 2). The packet length is that
 * plus the filter size, and the FilterData setter keeps it current. The reader constructor gets
 * the body length from the caller and reads the remaining filter bytes in chunks.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class PluginListRequest : Packet
	{
		private long coreVer;
		private long updaterVer;
		private short filterCount;
		private byte[] filterData;
		public long CoreVersion
		{
			get
			{
				return this.coreVer;
			}
			set
			{
				this.coreVer = value;
			}
		}
		public long UpdaterVersion
		{
			get
			{
				return this.updaterVer;
			}
			set
			{
				this.updaterVer = value;
			}
		}
		public short FilterCount
		{
			get
			{
				return this.filterCount;
			}
			set
			{
				this.filterCount = value;
			}
		}
		public byte[] FilterData
		{
			get
			{
				return this.filterData;
			}
			set
			{
				this.filterData = value;
				// With 100 filter bytes the length becomes 118; clearing the filter sets it back
				// to 18. FilterCount is not checked against the data.
				base.Length = (uint)((this.filterData != null) ? (this.filterData.Length + 18) : 18);
			}
		}
		public PluginListRequest()
		{
			base.Length = 18u;
			this.Type = (short)Enums.Commands.LIST_PLUGINS;
		}
		internal PluginListRequest(BinaryReader reader, uint len)
		{
			this.coreVer = reader.ReadInt64();
			this.updaterVer = reader.ReadInt64();
			this.filterCount = reader.ReadInt16();
			// Checked after the fixed fields are read. A length of exactly 18 leaves an empty, not
			// null, filter array.
			if (len < 18u)
			{
				throw new Exception("Invalid packet length " + len);
			}
			long count = (long)((ulong)(len - 18u));
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// The buffer is capped at 81920 bytes, so a 200000-byte filter takes at least
				// three reads.
				byte[] buffer = new byte[(int)Math.Min(count, 81920L)];
				long copied = 0L;
				while (copied < count)
				{
					// Read may return fewer bytes than asked for, so the loop repeats until count
					// bytes have been copied.
					int read = reader.Read(buffer, 0, (int)Math.Min((long)buffer.Length, count - copied));
					if (read <= 0)
					{
						throw new Exception("Unexpected EOF after " + copied + " filter bytes");
					}
					memoryStream.Write(buffer, 0, read);
					copied += read;
				}
				this.filterData = memoryStream.ToArray();
			}
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.coreVer);
			writer.Write(this.updaterVer);
			writer.Write(this.filterCount);
			// Filter bytes are written whenever FilterData is set.
			if (this.filterData != null)
			{
				// Written with no length prefix; the reader gets the size from the packet length
				// minus 18.
				writer.Write(this.filterData);
			}
			writer.Flush();
		}
	}
}

/*
 * Requests an update for a plugin, sending the plugin id, the requested version and the client's
 * current plugin version as three Int64 values after the base header. The reader constructor reads
 * them back in the same order.
 */
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class PluginGetUpdateRequest : Packet
	{
		private long pluginId;
		private long reqVer;
		private long clientPluginVer;
		public long PluginId
		{
			get
			{
				return this.pluginId;
			}
			set
			{
				this.pluginId = value;
			}
		}
		public long RequestedVersion
		{
			get
			{
				return this.reqVer;
			}
			set
			{
				this.reqVer = value;
			}
		}
		public long ClientPluginVersion
		{
			get
			{
				return this.clientPluginVer;
			}
			set
			{
				this.clientPluginVer = value;
			}
		}
		public PluginGetUpdateRequest()
		{
			// 24 bytes covers the three 8-byte fields.
			base.Length = 24u;
			this.Type = (short)Enums.Commands.GET_PLUGIN_UPD;
		}
		internal PluginGetUpdateRequest(BinaryReader reader)
		{
			this.pluginId = reader.ReadInt64();
			this.reqVer = reader.ReadInt64();
			this.clientPluginVer = reader.ReadInt64();
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.pluginId);
			writer.Write(this.reqVer);
			writer.Write(this.clientPluginVer);
			writer.Flush();
		}
	}
}

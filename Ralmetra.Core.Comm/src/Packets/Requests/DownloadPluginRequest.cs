using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for a plugin file: plugin id, then the session id.
	/// </summary>
	public class DownloadPluginRequest : AbstractAuthRequest
	{
		public long PluginId { get; set; }

		public DownloadPluginRequest()
		{
			base.Length = 40u;
			this.Type = (short)Enums.Commands.DOWNLOAD_PLUGIN;
		}

		internal DownloadPluginRequest(BinaryReader reader)
		{
			this.PluginId = reader.ReadInt64();
			base.ReadSessionId(reader);
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.PluginId);
			base.WriteSessionId(writer);
			writer.Flush();
		}
	}
}

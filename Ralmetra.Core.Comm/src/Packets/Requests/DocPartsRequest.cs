using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Asks for parts of a document: document id, requested and current version, the miniature
	/// and metadata-only flags, the session id, then a short count of (offset, length) pairs.
	/// A length of -1 from offset 0 is the whole file.
	/// </summary>
	public class DocPartsRequest : AbstractAuthRequest
	{
		private readonly List<KeyValuePair<long, long>> parts = new List<KeyValuePair<long, long>>();

		public long DocumentId { get; set; }
		public long RequestedVersion { get; set; }
		public long CurrentVersion { get; set; }
		public bool GetMiniature { get; set; }
		public bool MetadataOnly { get; set; }

		public KeyValuePair<long, long>[] Parts
		{
			get { return parts.ToArray(); }
		}

		public override uint Length
		{
			get { return (uint)(8 + 8 + 8 + 1 + 1 + 32 + 2 + parts.Count * 16); }
		}

		public DocPartsRequest()
		{
			this.Type = (short)Enums.Commands.DOC_PART_REQ;
		}

		internal DocPartsRequest(BinaryReader reader)
		{
			this.DocumentId = reader.ReadInt64();
			this.RequestedVersion = reader.ReadInt64();
			this.CurrentVersion = reader.ReadInt64();
			this.GetMiniature = reader.ReadBoolean();
			this.MetadataOnly = reader.ReadBoolean();
			base.ReadSessionId(reader);
			short count = reader.ReadInt16();
			for (int i = 0; i < count; i++)
			{
				parts.Add(new KeyValuePair<long, long>(reader.ReadInt64(), reader.ReadInt64()));
			}
		}

		public void AddWholePart()
		{
			parts.Add(new KeyValuePair<long, long>(0L, -1L));
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.DocumentId);
			writer.Write(this.RequestedVersion);
			writer.Write(this.CurrentVersion);
			writer.Write(this.GetMiniature);
			writer.Write(this.MetadataOnly);
			base.WriteSessionId(writer);
			writer.Write((short)parts.Count);
			foreach (var part in parts)
			{
				writer.Write(part.Key);
				writer.Write(part.Value);
			}
			writer.Flush();
		}
	}
}

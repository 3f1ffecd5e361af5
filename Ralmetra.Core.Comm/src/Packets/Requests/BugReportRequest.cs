using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Reports a bug with its attachments; the session id is optional.
	/// </summary>
	public class BugReportRequest : AbstractDictionaryPacket, ISessionRequest
	{
		private enum Fields : ushort
		{
			SessionId,
			BugType,
			Attachments
		}

		public BugReportRequest(BugType bugType, Attachement[] attachments)
		{
			Type = (short)Enums.Commands.CRASH_REPORT;
			PutInt((ushort)Fields.BugType, (int)bugType);
			using (var ms = new MemoryStream())
			using (var writer = new BinaryWriter(ms))
			{
				writer.Write(attachments.Length);
				foreach (var attachment in attachments)
				{
					attachment.ToStream(writer);
				}
				writer.Flush();
				PutItem((ushort)Fields.Attachments, ms.ToArray());
			}
		}

		internal BugReportRequest(BinaryReader reader) : base(reader)
		{
		}

		public string SessionId
		{
			get { return GetString((ushort)Fields.SessionId); }
			set { PutString((ushort)Fields.SessionId, value); }
		}

		public BugType BugType
		{
			get { return (BugType)GetInt((ushort)Fields.BugType); }
		}

		public Attachement[] Attachments
		{
			get
			{
				var result = new List<Attachement>();
				var raw = GetItem((ushort)Fields.Attachments);
				if (raw == null) return result.ToArray();
				using (var reader = new BinaryReader(new MemoryStream(raw)))
				{
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						result.Add(new Attachement(reader));
					}
				}
				return result.ToArray();
			}
		}
	}
}

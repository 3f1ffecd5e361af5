using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Lists the account's documents: the session id, the filter count, then the filters'
	/// bytes one after another (each as AbstractQueryFilter.toByteArray writes it).
	/// </summary>
	public class DocListRequest : AbstractAuthRequest
	{
		private byte[] filterData = new byte[0];

		public byte FilterCount { get; set; }

		public byte[] FilterData
		{
			get { return filterData; }
			set { filterData = value ?? new byte[0]; }
		}

		public override uint Length
		{
			get { return (uint)(32 + 1 + filterData.Length); }
		}

		public DocListRequest()
		{
			this.Type = (short)Enums.Commands.LIST_DOCS_REQ;
		}

		/// <summary>
		/// The filters take the rest of the body, whose size comes from the header length.
		/// </summary>
		internal DocListRequest(BinaryReader reader, uint length)
		{
			base.ReadSessionId(reader);
			this.FilterCount = reader.ReadByte();
			this.filterData = reader.ReadBytes((int)length - 33);
		}

		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.WriteSessionId(writer);
			writer.Write(this.FilterCount);
			writer.Write(this.filterData);
			writer.Flush();
		}
	}
}

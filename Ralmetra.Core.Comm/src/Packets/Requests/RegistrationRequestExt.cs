/*
 * Extends the registration request with a loyalty flag written as one byte and an extra-data
 * string built from RegistrationExtra. In both ToStream and the reader constructor, these follow
 * the base fields.
 */
using Ralmetra.Core.Comm.Enums;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class RegistrationRequestExt : RegistrationRequest
	{
		public bool JoinLoyalty
		{
			get;
			set;
		}
		public RegistrationExtra ExtraData
		{
			get;
			set;
		}
		public override uint Length
		{
			get
			{
				int extraDataLength = 0;
				if (this.ExtraData != null)
				{
					extraDataLength = base.GetEncodedStringLength(this.ExtraData.ToString());
				}
				// The +1 is the loyalty bool; a null ExtraData adds nothing for the string.
				return base.Length + (uint)extraDataLength + 1u;
			}
		}
		public RegistrationRequestExt()
		{
			this.Type = (short)Commands.REGISTER_REQ_EXT;
		}
		internal RegistrationRequestExt(BinaryReader reader, Versions ver) : base(reader, ver)
		{
			this.JoinLoyalty = reader.ReadBoolean();
			string s = base.ReadString(reader);
			// Always creates ExtraData, with defaults when the string is null or empty.
			this.ExtraData = new RegistrationExtra(s);
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			writer.Write(this.JoinLoyalty);
			string value = (this.ExtraData != null) ? this.ExtraData.ToString() : null;
			base.writeString(writer, value);
		}
	}
}

using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class RetrieveDeviceCodeRequest : AbstractDictionaryPacket
	{
		/// <summary>
		/// Keys 0 to 3 follow this order: manufacturer, model, user name, password.
		/// </summary>
		private enum Fields : ushort
		{
			Manufacturer,
			Model,
			UserName,
			Pass
		}
		public string Manufacturer
		{
			get
			{
				return base.GetString(0);
			}
			set
			{
				base.PutString(0, value);
			}
		}
		public string Model
		{
			get
			{
				return base.GetString(1);
			}
			set
			{
				base.PutString(1, value);
			}
		}
		public string UserName
		{
			get
			{
				return base.GetString(2);
			}
			set
			{
				base.PutString(2, value);
			}
		}
		public string Password
		{
			get
			{
				return base.GetString(3);
			}
			set
			{
				base.PutString(3, value);
			}
		}
		public RetrieveDeviceCodeRequest()
		{
			this.Type = (short)Enums.Commands.RETRIEVE_DEVICE_CODE;
		}
		internal RetrieveDeviceCodeRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

/*
 * Carries a request for a device code, built from a device's manufacturer and model plus a user
 * name and password. Each property maps to one member of the Fields enum, so the member order
 * fixes the key each string is stored under.
 */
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
				// Casting the enum to ushort gives the key, so Manufacturer is stored under key 0.
				return base.GetString((ushort)Fields.Manufacturer);
			}
			set
			{
				base.PutString((ushort)Fields.Manufacturer, value);
			}
		}
		public string Model
		{
			get
			{
				return base.GetString((ushort)Fields.Model);
			}
			set
			{
				base.PutString((ushort)Fields.Model, value);
			}
		}
		public string UserName
		{
			get
			{
				return base.GetString((ushort)Fields.UserName);
			}
			set
			{
				base.PutString((ushort)Fields.UserName, value);
			}
		}
		public string Password
		{
			get
			{
				return base.GetString((ushort)Fields.Pass);
			}
			set
			{
				base.PutString((ushort)Fields.Pass, value);
			}
		}
		public RetrieveDeviceCodeRequest()
		{
			// The reader overload below sets no type and reads nothing beyond what its base
			// constructor reads.
			this.Type = (short)Enums.Commands.RETRIEVE_DEVICE_CODE;
		}
		internal RetrieveDeviceCodeRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

/*
 * Dictionary-based request that replaces a device code, carrying the device id, user name,
 * password and old and new codes as keyed entries.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class ChangeDeviceCodeRequest : AbstractDictionaryPacket
	{

		/// <summary>
		/// Keys come from declaration order, so inserting or reordering members shifts the numeric
		/// key of every later field.
		/// </summary>
		enum Fields : ushort
		{
			DeviceId
			, UserName
			, Pass
			, OldDeviceCode
			, NewDeviceCode
		}

		public long DeviceId
		{
			get { return GetLong((ushort)Fields.DeviceId, 0L); }
			set { PutLong((ushort)Fields.DeviceId, value); }
		}

		public string UserName
		{
			get { return GetString((ushort)Fields.UserName); }
			set { PutString((ushort)Fields.UserName, value); }
		}

		public string Password
		{
			get { return GetString((ushort)Fields.Pass); }
			set { PutString((ushort)Fields.Pass, value); }
		}


		public string NewDeviceCode
		{
			get { return GetString((ushort)Fields.NewDeviceCode); }
			set { PutString((ushort)Fields.NewDeviceCode, value); }
		}

		public string OldDeviceCode
		{
			get { return GetString((ushort)Fields.OldDeviceCode); }
			set { PutString((ushort)Fields.OldDeviceCode, value); }
		}

		public ChangeDeviceCodeRequest()
		{
			Type = (short)Enums.Commands.CHANGE_DEVICE_CODE;
		}

		internal ChangeDeviceCodeRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

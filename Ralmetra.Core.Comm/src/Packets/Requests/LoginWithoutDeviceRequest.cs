using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Checks a user name and password without a device (LoginNoDeviceReqFields entries).
	/// </summary>
	public class LoginWithoutDeviceRequest : AbstractDictionaryPacket
	{
		public LoginWithoutDeviceRequest()
		{
			Type = (short)Enums.Commands.AUTH_NO_DEVICE;
		}

		internal LoginWithoutDeviceRequest(BinaryReader reader) : base(reader)
		{
		}

		public string User
		{
			get { return GetString((ushort)LoginNoDeviceReqFields.UserName); }
			set { PutString((ushort)LoginNoDeviceReqFields.UserName, value); }
		}

		public string Password
		{
			get { return GetString((ushort)LoginNoDeviceReqFields.Password); }
			set { PutString((ushort)LoginNoDeviceReqFields.Password, value); }
		}
	}
}

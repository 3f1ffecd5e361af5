using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Device request made through an external sign-in service (EXT_AUTH_ACTIVATION): Command says
	/// what is asked, the other fields are what that command needs. Fields travel as the
	/// dictionary entries of Props.
	/// </summary>
	public class ExtAuthRequest : AutoSerializedPacket
	{
		public enum AuthCommand
		{
			Activate,
			RequestAuthToken,
			RequestUnlimitedToken,
			Deactivate
		}

		public enum Props
		{
			Command,
			DeviceCode,
			Token,
			ServiceName,
			ServiceUsername,
			TokenLevel,
			Password
		}

		protected override Type PropertyList
		{
			get { return typeof(Props); }
		}

		public ExtAuthRequest(AuthCommand command)
		{
			Type = (short)Enums.Commands.EXT_AUTH_ACTIVATION;
			Command = command;
		}

		public ExtAuthRequest(Packet basePacket, BinaryReader reader) : base(basePacket, reader)
		{
		}

		public AuthCommand Command { get; set; }
		public byte[] DeviceCode { get; set; }
		public string Token { get; set; }
		public Domain ServiceName { get; set; }
		public string ServiceUsername { get; set; }
		public TokenLevel TokenLevel { get; set; }
		public string Password { get; set; }
	}
}

/*
 * Activation request that adds a device code to the credential packet and, from protocol V16 on,
 * an ASCII locale. Each added field is a 16-bit length followed by that many bytes. The reading
 * constructor lets the AuthRequest constructor consume the credential block first. Length, the
 * reading constructor and ToStream must agree on this layout for the active version.
 */
using System;
using System.Text;
using System.IO;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public class ActivateRequest : AuthRequest 
	{
		public const string TABLET = "TAB";
		public const string SMARTPHONE = "PHONE";

		protected byte[] deviceCode;
		
		public byte[] DeviceCode {
			get { return deviceCode; }
			set { deviceCode = value; }
		}

		byte[] locale;
		public string ActivationLocale
		{
			get { return null == locale ? null : Encoding.ASCII.GetString(locale); }
			set { locale = value == null ? null : Encoding.ASCII.GetBytes(value); }
		}


		public override uint Length {
			get {
				// Each added field costs two length bytes even when absent; e.g. a 10-byte device
				// code adds 12 to the base length.
				var ret = base.Length + (uint)(deviceCode != null ? deviceCode.Length + 2 : 2);
				if (PacketVersion < Versions.V16) return ret;
				return ret + 2 + (uint)(locale?.Length ?? 0);
			}
		}
		
		public ActivateRequest ()
		{
			Type = (short) Enums.Commands.ACTIVATE;
		}
		
		public ActivateRequest (int version) : base (version)
		{
			Type = (short) Enums.Commands.ACTIVATE;
		}
		
		public ActivateRequest (BinaryReader reader, Versions ver) : base (reader)
		{
			protVer = (int)ver;

			short devCodeLen = reader.ReadInt16();
			// A zero or negative length leaves deviceCode null, and ToStream writes null back as a
			// zero length.
			if (devCodeLen > 0) deviceCode = reader.ReadBytes(devCodeLen);

			if (Version >= Versions.V16)
			{
				short localeLen = reader.ReadInt16();
				if (localeLen > 0) locale = reader.ReadBytes(localeLen);
			}
		}
		
		public override void ToStream (BinaryWriter writer)
		{
			base.ToStream (writer);
			writer.Write((short)(deviceCode?.Length ?? 0));
			if (deviceCode != null) writer.Write(deviceCode, 0, deviceCode.Length);

			if (PacketVersion >= Versions.V16)
			{
				writer.Write((short)(locale?.Length ?? 0));
				if (locale != null) writer.Write(locale, 0, locale.Length);
			}
			writer.Flush();
		}
	}
}

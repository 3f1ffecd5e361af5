/*
 * Credential request, marked obsolete, carrying a device id plus user and password as
 * 16-bit-length-prefixed byte blocks. The User and Password setters keep the length fields in step
 * with the arrays, and Length, the reading constructor and ToStream all rely on those lengths.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	[Obsolete("not supported in syncserver since 2011-07-01; use LoginRequest instead")]
	public class AuthRequest : Packet
	{
		protected int userLen;
		protected int passLen;
		protected byte[] user;
		protected byte[] pass;
		protected long deviceId;
		public byte[] User
		{
			get { return user; }
			set 
			{ 
				user = value;
				userLen = user != null ? user.Length : 0;
			}
		}
		public byte[] Password
		{
			get { return pass; }
			set 
			{ 
				pass = value; 
				passLen = pass != null ? pass.Length : 0;
			}
		}
		public long DeviceId 
		{ 
			get { return deviceId; } 
			set { deviceId = value; } 
		}
		public override uint Length {
			get {
				// Twelve bytes are the 8-byte device id and two 2-byte length prefixes; e.g. a
				// 4-byte user and 6-byte password give 22.
				return (uint)(12 + userLen + passLen);
			}
		}
		public AuthRequest ()
		{
			Type = (short)Enums.Commands.AUTH;
		}

		public AuthRequest (int version) : base (version)
		{
			Type = (short)Enums.Commands.AUTH;
		}

		protected internal AuthRequest (BinaryReader reader)
		{
			deviceId = reader.ReadInt64();
			userLen = reader.ReadInt16();
			user = new byte[userLen];
			int read = 0;
			// Reads that return zero bytes are tolerated twice; the third one aborts with an
			// exception.
			int emptycounter = 3;
			while (read < userLen)
			{
				int b = reader.Read(user, read, user.Length - read);
				if (b == -1)
				{
					throw new Exception("Unexpected EOF (-1 bytes read) after " + read + " user name bytes");
				}
				else if (b == 0)
				{
					--emptycounter;
					if (emptycounter == 0)
					{
						throw new Exception("Unexpected EOF (0 bytes read) after " + read + " user name bytes");
					}
				}
	
				read += b;
			}
			passLen = reader.ReadInt16();
			pass = new byte[passLen];
			read = 0;
			while (read < passLen)
			{
				int b = reader.Read(pass, read, pass.Length - read);
				// Unlike the user-name loop, this one fails on the first read that returns no
				// data.
				if (b <= 0)
				{
					throw new Exception("Unexpected EOF after " + read + " password bytes");
				}
				read += b;
			}
		}

		public override void ToStream (BinaryWriter writer)
		{
			base.ToStream (writer);
			writer.Write (deviceId);
			writer.Write ((short)userLen);
			writer.Write (user);
			writer.Write ((short)passLen);
			writer.Write (pass);
			writer.Flush();
		}
	}
}

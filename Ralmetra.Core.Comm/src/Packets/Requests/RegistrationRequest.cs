/*
 * Registration request that adds an email address, a domain and a locale after the fields of the
 * activation request it extends; domain and locale are each sent as a 16-bit value. ToStream
 * writes them, and the reader constructor reads them, in that order after the base fields.
 */
using Ralmetra.Core.Comm.Enums;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
    [Obsolete("use RegistrationRequestExt instead")]
	public class RegistrationRequest : ActivateRequest
	{
		public const int MINIMAL_PASSWORD_LENGTH = 6;
		public const int MINIMAL_LOGIN_LENGTH = 5;
		/// <summary>
		/// Validation constants exposed to callers; nothing in this class applies them.
		/// </summary>
		public const string EMAIL_PATTERN_STRICT = "^(([^<>()[\\]\\\\.,;:\\s@\\\"]+(\\.[^<>()[\\]\\\\.,;:\\s@\\\"]+)*)|(\\\".+\\\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$";
		public const string LOGIN_PATTERN = "^[a-zA-Z0-9_-]+$";
		public string Email
		{
			get;
			set;
		}
		public UserDomain Domain
		{
			get;
			set;
		}
		public UserLocale Locale
		{
			get;
			set;
		}
		public override uint Length
		{
			get
			{
				// The +4 covers the two Int16 values for Domain and Locale; the email's size comes
				// from GetEncodedStringLength.
				return base.Length + (uint)(base.GetEncodedStringLength(this.Email) + 4);
			}
		}
		public RegistrationRequest()
		{
			this.Type = (short)Commands.REGISTER_REQ;
		}
		internal RegistrationRequest(BinaryReader reader, Versions ver) : base(reader, ver)
		{
			this.Email = base.ReadString(reader);
			short value = reader.ReadInt16();
			// The cast does not check the range, so any 16-bit value is accepted.
			this.Domain = (UserDomain)value;
			value = reader.ReadInt16();
			this.Locale = (UserLocale)value;
		}
		public override void ToStream(BinaryWriter writer)
		{
			base.ToStream(writer);
			base.writeString(writer, this.Email);
			writer.Write((short)this.Domain);
			writer.Write((short)this.Locale);
		}
	}
}

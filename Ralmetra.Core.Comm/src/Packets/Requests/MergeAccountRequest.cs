/*
 * Carries a request to merge two accounts: a name, password and domain for the current account and
 * for the target account, plus a device id and a locale. Each property reads or writes one keyed
 * field of the base dictionary packet, so the values live in the base storage and not in fields of
 * this class.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets;
using System;
using System.IO;
namespace Ralmetra.Core.Comm.Packets.Requests
{
	/// <summary>
	/// Fields use fixed keys 0 to 7; changing a key breaks the other side of the exchange.
	/// </summary>
	public class MergeAccountRequest : AbstractDictionaryPacket
	{
		public string CurrentAccountName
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
		public string CurrentAccountPassword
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
		public Domain CurrentAccountDomain
		{
			get
			{
				// A missing domain reads as 0.
				return (Domain)base.GetInt(2, 0);
			}
			set
			{
				base.PutInt(2, (int)value);
			}
		}
		public string TargetAccountName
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
		public string TargetAccountPassword
		{
			get
			{
				return base.GetString(4);
			}
			set
			{
				base.PutString(4, value);
			}
		}
		public Domain TargetAccountDomain
		{
			get
			{
				// As with the current domain, a missing key 5 reads as 0.
				return (Domain)base.GetInt(5, 0);
			}
			set
			{
				base.PutInt(5, (int)value);
			}
		}
		public long DeviceId
		{
			get
			{
				return base.GetLong(6);
			}
			set
			{
				base.PutLong(6, value);
			}
		}
		public string Locale
		{
			get
			{
				return base.GetString(7);
			}
			set
			{
				base.PutString(7, value);
			}
		}
		public MergeAccountRequest()
		{
			// Only this constructor sets the command type.
			this.Type = (short)Enums.Commands.MERGE_ACCOUNTS_REQ;
		}
		/// <summary>
		/// The reader overload adds nothing to what the base constructor reads.
		/// </summary>
		internal MergeAccountRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}

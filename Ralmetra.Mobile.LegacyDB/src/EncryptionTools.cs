using System;
using System.Security.Cryptography;
using System.Text;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.LegacyDB
{
	/// <summary>
	/// Holds the two key components for the legacy store; Init must be called before any encrypted
	/// table is read.
	/// </summary>
	public static class EncryptionTools
	{
		private static readonly MD5 Md5 = new MD5CryptoServiceProvider();

		/// <summary>
		/// Settable so that the source of ComponentTwo can be replaced; by default it ignores the
		/// vendor id and hashes the device id.
		/// </summary>
		public static Func<string, byte[]> ComponentTwoFactory { get; set;} = _ =>
		{
			return HashDeviceCode();
		};

		public static void Init(string userName, string vendorId)
		{
			ComponentOne = BuildComponentOne(userName);
			ComponentTwo = BuildComponentTwo(vendorId);
		}

		public static byte[] ComponentOne { get; private set; }
		public static byte[] ComponentTwo { get; private set; }

		private static byte[] BuildComponentOne(string userName)
		{
			var deviceCode = GetStaticDeviceCode();

			// With no user name, ComponentOne is the fixed device code on its own.
			if (!string.IsNullOrEmpty(userName))
			{
				var userNameHash = Md5.ComputeHash(Encoding.UTF8.GetBytes(userName));
				userNameHash = AddToInsertToBytes(deviceCode, userNameHash);
				return userNameHash;
			}
			else
			{
				return deviceCode;
			}
		}

		private static byte[] GetStaticDeviceCode()
		{
			var sb = new StringBuilder();

			sb.Append("Android||Android 2.2+");
			sb.Append("||");
			// This constant string is the base of ComponentOne, so any change to it makes existing
			// encrypted data unreadable.
			sb.Append("0000-1111-2222-3333");

			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		private static byte[] BuildComponentTwo(string vendorId)
		{
			return GetValue(ComponentTwoFactory(vendorId));
		}

		public static byte[] HashDeviceCode()
		{
			var deviceCode = GetDeviceCode();

			// Tablets change the middle byte by one before hashing, stepping down instead of up at
			// 255 so the value never wraps.
			if (IsTablet())
			{
				var b = deviceCode[deviceCode.Length / 2];

				if (b < 255)
					deviceCode[deviceCode.Length / 2] = (byte) (b + 1);
				else
					deviceCode[deviceCode.Length / 2] = (byte) (b - 1);
			}

			return Md5.ComputeHash(deviceCode);
		}

		private static byte[] GetDeviceCode()
		{
			string code = IoCContainer.Instance.Resolve<IPlatformInfo>().GetDeviceIdWithoutPostfix();
			return Encoding.UTF8.GetBytes(code);
		}

		private static bool IsTablet()
		{
            return IoCContainer.Instance.Resolve<IPlatformInfo>().IsTablet;
		}

		/// <summary>
		/// Reads hex digit pairs into up to 16 bytes, starting at index 1, skipping '-' and taking
		/// letters as lowercase; any bytes left unfilled stay zero.
		/// </summary>
		private static byte[] GetValue(byte[] str)
		{
			var result = new byte[16];
			var j = 0;

			for (var i = 1; i < str.Length - 1 && j < result.Length;)
			{
				if (str[i] == '-')
				{
					++i;
				}
				else
				{
					// Example: for "a3" the low nibble is '3' - '0' = 3 and the high nibble is 'a'
					// - 'W' = 10, which gives 0xA3.
					result[j] = (byte) (str[i + 1] - (str[i + 1] < 'a' ? '0' : 'W'));
					result[j++] += (byte) ((str[i] - (str[i] < 'a' ? '0' : 'W')) << 4);
					i += 2;
				}
			}

			return result;
		}

		private static byte[] AddToInsertToBytes(byte[] src, byte[] usr)
		{
			// A missing hash, or one shorter than 16 bytes, leaves the device code unchanged.
			if (usr == null || usr.Length < 16)
				return src;

			var result = new byte[src.Length];
			Array.Copy(src, result, src.Length);

			// Starting at offset usr[9] % 5, every fifth byte of the device code is replaced by
			// the hash byte at the same index, up to the shorter length of the two.
			for (int i = usr[9] % 5; i < result.Length && i < usr.Length; i += 5)
				result[i] = usr[i];

			return result;
		}
	}
}

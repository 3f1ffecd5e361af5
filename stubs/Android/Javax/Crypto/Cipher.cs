// Stand-in for Mono.Android's Javax.Crypto.Cipher: "AES/GCM/NoPadding" over .NET's AES-GCM (the
// output is the ciphertext followed by the tag, as Java's).
using System;
using System.Security.Cryptography;
using Javax.Crypto.Spec;

namespace Javax.Crypto
{
	public partial class Cipher : Java.Lang.Object
	{
		const string AesGcmNoPadding = "AES/GCM/NoPadding";

		CipherMode _mode;
		byte[] _key;
		byte[] _iv;
		int _tagBytes = 16;

		Cipher() { }

		public static Cipher GetInstance(string transformation)
			=> transformation == AesGcmNoPadding ? new Cipher() : throw new Java.Security.NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);

		public void Init(CipherMode opmode, Java.Security.IKey key, Java.Security.Spec.IAlgorithmParameterSpec @params)
		{
			switch (@params)
			{
				case GCMParameterSpec gcm:
					_iv = gcm.GetIV();
					_tagBytes = gcm.TLen / 8;
					break;
				case IvParameterSpec iv:
					_iv = iv.GetIV();
					break;
				default:
					throw new Java.Security.InvalidAlgorithmParameterException("GCM parameters expected");
			}

			_mode = opmode;
			_key = key.GetEncoded();
		}

		public byte[] DoFinal(byte[] input) => DoFinal(input, 0, input.Length);

		public byte[] DoFinal(byte[] input, int inputOffset, int inputLen)
		{
			if (_key == null)
			{
				throw new Java.Lang.IllegalStateException("Cipher not initialized");
			}

			using var aes = new AesGcm(_key, _tagBytes);
			if (_mode == CipherMode.EncryptMode)
			{
				var cipherText = new byte[inputLen];
				var tag = new byte[_tagBytes];
				aes.Encrypt(_iv, new ReadOnlySpan<byte>(input, inputOffset, inputLen), cipherText, tag);
				var output = new byte[inputLen + _tagBytes];
				Buffer.BlockCopy(cipherText, 0, output, 0, inputLen);
				Buffer.BlockCopy(tag, 0, output, inputLen, _tagBytes);
				return output;
			}

			if (inputLen < _tagBytes)
			{
				throw new AEADBadTagException("Input too short - need tag");
			}

			var plain = new byte[inputLen - _tagBytes];
			try
			{
				aes.Decrypt(_iv, new ReadOnlySpan<byte>(input, inputOffset, plain.Length), new ReadOnlySpan<byte>(input, inputOffset + plain.Length, _tagBytes), plain);
			}
			catch (AuthenticationTagMismatchException e)
			{
				throw new AEADBadTagException(e.Message);
			}

			return plain;
		}
	}
}

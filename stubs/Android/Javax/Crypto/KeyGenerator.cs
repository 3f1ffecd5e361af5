// Stand-in for Mono.Android's Javax.Crypto.KeyGenerator: AES keys from the system's random
// numbers; with the AndroidKeyStore provider the key is kept in the key store under the spec's alias.
using System.IO;
using System.Security.Cryptography;
using Android.Security.Keystore;

namespace Javax.Crypto
{
	public partial class KeyGenerator : Java.Lang.Object
	{
		readonly string _algorithm;
		readonly string _provider;
		KeyGenParameterSpec _spec;
		int _keySizeBits = 256;

		KeyGenerator(string algorithm, string provider)
		{
			_algorithm = algorithm;
			_provider = provider;
		}

		public static KeyGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);

		public static KeyGenerator GetInstance(string algorithm, string provider)
			=> algorithm == KeyProperties.KeyAlgorithmAes
				? new KeyGenerator(algorithm, provider)
				: throw new Java.Security.NoSuchAlgorithmException(algorithm + " KeyGenerator not available");

		public void Init(Java.Security.Spec.IAlgorithmParameterSpec @params)
		{
			_spec = @params as KeyGenParameterSpec ?? throw new Java.Security.InvalidAlgorithmParameterException("Unsupported params");
			if (_spec.KeySize > 0)
			{
				_keySizeBits = _spec.KeySize;
			}
		}

		public void Init(int keysize) => _keySizeBits = keysize;

		public ISecretKey GenerateKey()
		{
			var key = RandomNumberGenerator.GetBytes(_keySizeBits / 8);
			if (_provider == Java.Security.KeyStore.AndroidKeyStore)
			{
				if (_spec == null)
				{
					throw new Java.Lang.IllegalStateException("Not initialized");
				}

				Directory.CreateDirectory(Java.Security.KeyStore.Folder);
				File.WriteAllBytes(Path.Combine(Java.Security.KeyStore.Folder, _spec.KeystoreAlias), key);
			}

			return new SecretKey(key, _algorithm);
		}
	}
}

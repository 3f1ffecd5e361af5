// Part of the Mono.Android stand-in: the secret key objects the key store and generator give out.
namespace Javax.Crypto
{
	internal sealed class SecretKey : Java.Lang.Object, ISecretKey
	{
		readonly byte[] _key;

		internal SecretKey(byte[] key, string algorithm)
		{
			_key = key;
			Algorithm = algorithm;
		}

		public string Algorithm { get; }
		public string Format => "RAW";
		public byte[] GetEncoded() => (byte[])_key.Clone();
	}
}

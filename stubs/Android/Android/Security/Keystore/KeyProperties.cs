// Stand-in for Mono.Android's Android.Security.Keystore.KeyProperties.
namespace Android.Security.Keystore
{
	public abstract partial class KeyProperties : Java.Lang.Object
	{
		public const string KeyAlgorithmAes = "AES";
		public const string BlockModeGcm = "GCM";
		public const string BlockModeCbc = "CBC";
		public const string EncryptionPaddingNone = "NoPadding";
		public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
	}
}

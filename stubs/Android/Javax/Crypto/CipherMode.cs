// Stand-in for Mono.Android's Javax.Crypto.CipherMode.
namespace Javax.Crypto
{
	public enum CipherMode
	{
		EncryptMode = 1,
		DecryptMode = 2,
		WrapMode = 3,
		UnwrapMode = 4,
	}
}

// Stand-in for Mono.Android's Javax.Crypto.ISecretKey.
namespace Javax.Crypto
{
	public partial interface ISecretKey : Java.Security.IKey
	{
	}
}

// Stand-in for Mono.Android's Java.Security.IPrivateKey (java.security.PrivateKey): the private half of a
// key pair.
namespace Java.Security
{
	public partial interface IPrivateKey : IKey
	{
	}
}

// Stand-in for Mono.Android's Javax.Crypto.AEADBadTagException.
namespace Javax.Crypto
{
	public partial class AEADBadTagException : Java.Security.GeneralSecurityException
	{
		public AEADBadTagException(string message) : base(message) { }
	}
}

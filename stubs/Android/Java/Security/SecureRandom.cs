// Stand-in for Mono.Android's Java.Security.SecureRandom: the system's cryptographic random numbers.
using System.Security.Cryptography;

namespace Java.Security
{
	public partial class SecureRandom : Java.Lang.Object
	{
		public void NextBytes(byte[] bytes) => RandomNumberGenerator.Fill(bytes);

		public int NextInt(int bound) => RandomNumberGenerator.GetInt32(bound);
	}
}

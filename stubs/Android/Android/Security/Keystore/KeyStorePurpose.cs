// Stand-in for Mono.Android's Android.Security.Keystore.KeyStorePurpose.
using System;

namespace Android.Security.Keystore
{
	[Flags]
	public enum KeyStorePurpose
	{
		Encrypt = 1,
		Decrypt = 2,
		Sign = 4,
		Verify = 8,
	}
}

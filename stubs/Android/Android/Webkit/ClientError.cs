// Stand-in for Mono.Android's Android.Webkit.ClientError (values as Android's).
namespace Android.Webkit
{
	public enum ClientError
	{
		Unknown = -1,
		HostLookup = -2,
		Connect = -6,
		Timeout = -8,
		FileNotFound = -14,
	}
}

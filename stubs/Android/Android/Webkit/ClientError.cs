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
		UnsupportedAuthScheme = -3,
		Authentication = -4,
		ProxyAuthentication = -5,
		Io = -7,
		RedirectLoop = -9,
		FailedSslHandshake = -11,
	}
}

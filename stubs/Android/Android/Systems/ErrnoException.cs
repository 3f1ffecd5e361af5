// Stand-in for Mono.Android's Android.Systems.ErrnoException.
namespace Android.Systems
{
	public sealed partial class ErrnoException : Java.Lang.Exception
	{
		public ErrnoException(string functionName, int errno) : base(functionName + " failed: errno " + errno)
		{
			Errno = errno;
		}

		public int Errno { get; }
	}
}

// Stand-in for Mono.Android's Android.OS.SystemClock: time since this process started stands for time since boot.
using System.Diagnostics;

namespace Android.OS
{
	public sealed partial class SystemClock : Java.Lang.Object
	{
		static readonly Stopwatch SinceStart = Stopwatch.StartNew();

		public static long ElapsedRealtime() => SinceStart.ElapsedMilliseconds;
		public static long UptimeMillis() => SinceStart.ElapsedMilliseconds;
		public static long CurrentThreadTimeMillis() => SinceStart.ElapsedMilliseconds;
	}
}

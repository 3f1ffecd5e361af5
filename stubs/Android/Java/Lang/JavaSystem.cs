// Stand-in for Mono.Android's Java.Lang.JavaSystem (java.lang.System).
using System;

namespace Java.Lang
{
	public sealed partial class JavaSystem : Object
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000L / System.Diagnostics.Stopwatch.Frequency);
		public static string GetProperty(string key) => Environment.GetEnvironmentVariable(key);
		public static string LineSeparator() => "\n";
	}
}

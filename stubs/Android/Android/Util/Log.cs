// Stand-in for Mono.Android's Android.Util.Log: the device log is standard error, one line each
// ("D/tag: message", as logcat prints them).
using System;

namespace Android.Util
{
	public sealed partial class Log : Java.Lang.Object
	{
		static int Write(char level, string tag, string msg)
		{
			Console.Error.WriteLine($"{level}/{tag}: {msg}");
			return msg?.Length ?? 0;
		}

		public static int Verbose(string tag, string msg) => Write('V', tag, msg);
		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
		public static int Warn(string tag, string msg) => Write('W', tag, msg);
		public static int Error(string tag, string msg) => Write('E', tag, msg);
		public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg + Environment.NewLine + tr);
		public static bool IsLoggable(string tag, LogPriority level) => true;
	}
}

// Stand-in for Mono.Android's Android.App.ApplicationExitInfo: a past exit of the app's process.
using System.IO;
using System.Text;

namespace Android.App
{
	public sealed partial class ApplicationExitInfo : Java.Lang.Object
	{
		public const int ReasonUnknown = 0;
		public const int ReasonExitSelf = 1;
		public const int ReasonSignaled = 2;
		public const int ReasonLowMemory = 3;
		public const int ReasonCrash = 4;
		public const int ReasonCrashNative = 5;
		public const int ReasonAnr = 6;

		readonly string _trace;

		internal ApplicationExitInfo(int pid, int reason, long timestamp, string description, string trace)
		{
			Pid = pid;
			Reason = reason;
			Timestamp = timestamp;
			Description = description;
			_trace = trace;
		}

		public int Pid { get; }
		public int Reason { get; }
		public long Timestamp { get; }
		public string Description { get; }

		/// <summary>The trace of an ANR (null when none was kept).</summary>
		public Stream TraceInputStream => _trace == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(_trace));
	}
}

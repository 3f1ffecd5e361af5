// Stand-in for Mono.Android's Android.App.ActivityManager: this machine's memory, and the app's
// past process exits as the host recorded them (none unless it records one).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
	public partial class ActivityManager : Java.Lang.Object
	{
		static readonly List<ApplicationExitInfo> Exits = new List<ApplicationExitInfo>();

		internal static void RecordExit(ApplicationExitInfo exitInfo)
		{
			lock (Exits)
			{
				Exits.Add(exitInfo);
			}
		}

		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			var info = GC.GetGCMemoryInfo();
			outInfo.TotalMem = info.TotalAvailableMemoryBytes;
			outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
			outInfo.Threshold = info.TotalAvailableMemoryBytes / 10;
			outInfo.LowMemory = outInfo.AvailMem < outInfo.Threshold;
		}

		public bool IsLowRamDevice => false;

		/// <summary>The app's heap limit in megabytes: a phone's large heap.</summary>
		public int MemoryClass => 512;

		/// <summary>The newest exits first (as Android's), at most maxNum (0: all).</summary>
		public IList<ApplicationExitInfo> GetHistoricalProcessExitReasons(string packageName, int pid, int maxNum)
		{
			lock (Exits)
			{
				IEnumerable<ApplicationExitInfo> exits = Exits.Where(e => pid == 0 || e.Pid == pid).OrderByDescending(e => e.Timestamp);
				return (maxNum > 0 ? exits.Take(maxNum) : exits).ToList();
			}
		}

		public partial class MemoryInfo : Java.Lang.Object
		{
			public long AvailMem { get; set; }
			public long TotalMem { get; set; }
			public long Threshold { get; set; }
			public bool LowMemory { get; set; }
		}
	}
}

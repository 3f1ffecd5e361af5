// Stand-in for Mono.Android's Android.OS.Process: this process and the app's user id.
namespace Android.OS
{
	public partial class Process : Java.Lang.Object
	{
		public const int SystemUid = 1000;
		public const int FirstApplicationUid = 10000;

		public static int MyPid() => System.Environment.ProcessId;
		public static int MyUid() => FirstApplicationUid;
		public static int MyTid() => System.Environment.CurrentManagedThreadId;
		public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
	}
}

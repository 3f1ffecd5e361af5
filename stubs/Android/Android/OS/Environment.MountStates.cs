// Stand-in for Mono.Android's Android.OS.Environment (the older app's members): the read-only mount state.
namespace Android.OS
{
	public partial class Environment
	{
		public const string MediaMountedReadOnly = "mounted_ro";
	}
}

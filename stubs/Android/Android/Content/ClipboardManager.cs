// Stand-in for Mono.Android's Android.Content.ClipboardManager: the device clipboard keeps the last clip.
namespace Android.Content
{
	public partial class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
		public bool HasPrimaryClip => PrimaryClip != null;
		public void ClearPrimaryClip() => PrimaryClip = null;
	}
}

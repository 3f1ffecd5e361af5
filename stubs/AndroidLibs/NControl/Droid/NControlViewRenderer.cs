// Stand-in for NControl's NControl.Droid.NControlViewRenderer: Init only keeps the renderer's assembly
// linked into the app on Android, so there is nothing for it to do here.
namespace NControl.Droid
{
	public partial class NControlViewRenderer
	{
		public static void Init() { }
	}
}

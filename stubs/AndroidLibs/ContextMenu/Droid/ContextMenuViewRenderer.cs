// Stand-in for ContextMenu's ContextMenu.Droid.ContextMenuViewRenderer: Preserve only keeps the renderer's
// assembly linked into the app on Android, so there is nothing for it to do here.
namespace ContextMenu.Droid
{
	public partial class ContextMenuViewRenderer
	{
		public static void Preserve() { }
	}
}

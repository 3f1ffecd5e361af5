// Stand-in for Naxam.BottomTabbedPage's Naxam.Controls.Platform.Droid.ItemAlignFlags: where a bottom tab's
// icon and title sit.
namespace Naxam.Controls.Platform.Droid
{
	public enum ItemAlignFlags
	{
		Default = 0,
		Center = 1,
	}
}

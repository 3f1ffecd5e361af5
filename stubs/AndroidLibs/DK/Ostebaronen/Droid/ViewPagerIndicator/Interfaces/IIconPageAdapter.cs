// Stand-in for Cheesebaron's ViewPagerIndicator (Interfaces.IIconPageAdapter; not served): a pager adapter whose
// pages each have an icon for the indicator.
namespace DK.Ostebaronen.Droid.ViewPagerIndicator.Interfaces
{
	public interface IIconPageAdapter
	{
		int GetIconResId(int index);

		int Count { get; }
	}
}

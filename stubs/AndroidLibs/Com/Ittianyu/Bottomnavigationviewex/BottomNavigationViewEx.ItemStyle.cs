// Stand-in for the BottomNavigationViewEx binding (more members): the item icon size (dp), title size (sp)
// and title typeface it keeps.
using Android.Graphics;

namespace Com.Ittianyu.Bottomnavigationviewex
{
	public partial class BottomNavigationViewEx
	{
		public float IconSize { get; private set; }

		public float TextSize { get; private set; }

		public Typeface Typeface { get; private set; }

		public BottomNavigationViewEx SetIconSize(float dpSize)
		{
			IconSize = dpSize;
			return this;
		}

		public BottomNavigationViewEx SetTextSize(float sp)
		{
			TextSize = sp;
			return this;
		}

		public BottomNavigationViewEx SetTypeface(Typeface typeface)
		{
			Typeface = typeface;
			return this;
		}
	}
}

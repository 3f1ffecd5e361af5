using Android.App;
using Android.Graphics;
using Android.Views;

namespace Ralmetra.Droid.Showcase.Utils
{
    public static class ShowcaseUtils
    {
        /// <summary>
        /// The centre of the view in its window; without fitting the system windows the status bar's
        /// height is taken off, as the hint is then laid out below it.
        /// </summary>
        public static Point GetCenter(Activity activity, View view, bool fitSystemWindows)
        {
            var location = new int[2];
            view.GetLocationInWindow(location);
            var x = location[0] + view.Width / 2;
            var y = location[1] + view.Height / 2;
            if (!fitSystemWindows)
            {
                y -= GetStatusBarHeight(activity);
            }

            return new Point(x, y);
        }

        private static int GetStatusBarHeight(Activity activity)
        {
            var id = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            return id > 0 ? activity.Resources.GetDimensionPixelSize(id) : 0;
        }
    }
}

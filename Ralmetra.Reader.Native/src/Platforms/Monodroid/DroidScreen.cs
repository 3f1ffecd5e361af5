/*
 * Reports Android screen layout to the shared reader code: fixed grid counts of 4 rows by 3 items
 * and 3 shelves, always color, and width and height in density-independent units. The constructor
 * fetches the window manager once and caches the display density; Width and Height then divide the
 * current display pixel size by it on each read.
 */
using Android.Content;
using Android.Util;
using Android.Views;

namespace Ralmetra.Reader.Native.Platforms.Monodroid {
    public class DroidScreen : IScreen {

        private IWindowManager mgr;
        private float densityScale;


        public DroidScreen(Context ctx) {
            this.Orientation = ScreenOrientation.NORMAL;
            using (DisplayMetrics metrics = new DisplayMetrics()) {
                var java = ctx.GetSystemService("window");
                mgr = Android.Runtime.Extensions.JavaCast<IWindowManager>(java);
                mgr.DefaultDisplay.GetMetrics(metrics);
                densityScale = metrics.Density;
            }
        }

        public int RowsOnScreen {
            get {
                return 4;
            }
        }


        public int ItemsInRow {
            get {
                return 3;
            }
        }


        public int ListItemsOnScreen {
            get {
                // With the fixed values this is 4 * 3 = 12 list items.
                return RowsOnScreen * ItemsInRow;
            }
        }

        public int ShelvesOnScreen {
            get {
                return 3;
            }
        }

        public ScreenOrientation Orientation {
            get;
            set;
        }

        public bool IsColor {
            get {
                return true;
            }
        }


        public int Width {
            get {
                // Example: a 720-pixel-wide display at density 2.0 gives 360; the int cast drops
                // any fraction.
                return (int) ((float) mgr.DefaultDisplay.Width / densityScale);
            }
        }

        public int Height {
            get {
                return (int) ((float) mgr.DefaultDisplay.Height / densityScale);
            }
        }
    }

}

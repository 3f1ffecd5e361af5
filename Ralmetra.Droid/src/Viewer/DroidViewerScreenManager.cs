/*
 * Keeps the screen awake while the viewer is shown. Setting KeepOn adds or clears the window's
 * keep-screen-on flag, but only when the current activity is a ViewerActivity; otherwise the value
 * is dropped. The change is posted to that activity's UI thread.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Optional;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Viewer
{
    public class DroidViewerScreenManager : Ralmetra.Viewer.ViewerScreenManager
    {
        /// <summary>
        /// The property has only a setter and nothing stores the value; the state lives only in the
        /// window flag.
        /// </summary>
        public override bool KeepOn
        {
            set => SetKeepOn(value);
        }

        private Option<ViewerActivity> ViewerActivity
        {
            // Evaluated on every access, so it reflects whichever activity is current at that
            // moment.
            get
            {
                Activity currentActivity = Platform.CurrentActivity;

                if (currentActivity is ViewerActivity viewerActivity)
                {
                    return Option.Some(viewerActivity);
                }

                return Option.None<ViewerActivity>();
            }
        }

        private void SetKeepOn(bool flag)
        {
            this.ViewerActivity
                .MatchSome(
                    activity => activity.RunOnUiThread(
                        () =>
                        {
                            if (flag)
                            {
                                activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                            }
                            else
                            {
                                activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                            }
                        }));
        }
    }
}

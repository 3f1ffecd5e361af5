using Android.Views;
using Ralmetra.Mobile.Platform;
using Optional;
using Platform = Xamarin.Essentials.Platform;

namespace Ralmetra.Droid.Native
{
    /// <summary>
    /// A long press's haptic feedback, performed by the window of the activity on screen; with no
    /// activity there is nothing to vibrate for.
    /// </summary>
    public class DroidHapticFeedbackService : IHapticFeedbackService
    {
        public void PerformLongPressFeedback() =>
            Platform.CurrentActivity.SomeNotNull()
                .FlatMap(activity => activity.Window.SomeNotNull())
                .MatchSome(window => window.DecorView.PerformHapticFeedback(FeedbackConstants.LongPress));
    }
}

/*
 * Builds an Android PendingIntent for the given target type and context, carrying an item id, a
 * spine index and a position in the chapter.
 */
using Android.App;
using Android.Content;

namespace Ralmetra.AudioServices
{
    public interface IAndroidNavigationService
    {
        PendingIntent BuildAudioNavigationIntent(
            System.Type target,
            Context context,
            long id,
            short spineIndex,
            int currPositionInChapter,
            int requestCode);
    }
}

/*
 * Adds nothing to its themed list view base; the constructor only forwards the Android context.
 */
namespace Ralmetra.Droid.Renderers
{
    public class AudioChapterListViewRenderer : ThemedListViewRenderer
    {
        public AudioChapterListViewRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }
    }
}

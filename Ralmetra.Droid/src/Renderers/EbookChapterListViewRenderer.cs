/*
 * Ebook chapter lists reuse the themed list view renderer unchanged; only the context-taking
 * constructor is added.
 */
using Android.Content;
using Ralmetra.Controls;

namespace Ralmetra.Droid.Renderers
{
    public class EbookChapterListViewRenderer : ThemedListViewRenderer
    {
        public EbookChapterListViewRenderer(Context context) : base(context)
        {
        }
    }
}

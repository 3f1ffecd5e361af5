/*
 * Plain data holder for one chapter entry: title, spine index, size and page count, all settable
 * with no validation.
 */
namespace Ralmetra.Mobile.Common.Bookmarks
{
    public class ChapterBookmark
    {
        public string Title
        {
            get;
            set;
        }

        public int SpineIndex
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public int PageCount
        {
            get;
            set;
        }
    }
}

/*
 * Tracks read regions per chapter: entering a chapter supplies its total word count, and ReadWords
 * takes a start and end position and returns a count.
 */
namespace Ralmetra.Mobile.Common.Reporting
{
    public interface IReadRegionsWrapper
    {
        void EnteredChapter(short idx, int totalWordCount);

        object Regions
        {
            get;
        }

        int TotalWordsRead
        {
            get;
        }

        int ReadWords(int startPosition, int endPosition, bool flexibleTotalWords);
    }
}

/*
 * Gives each wrapper its own ReadRegions tracker and forwards chapter entry, word-range reads and
 * the read total to it. Regions hands out the tracker itself as an object, which TimeStatsService
 * casts back to IReadRegions when saving.
 */
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Mobile.Common.Reporting;

namespace Ralmetra.Mobile.Shared
{
    internal class ReadRegionsWrapper : IReadRegionsWrapper
    {
        private readonly ReadRegions _readRegions;

        public ReadRegionsWrapper()
        {
            _readRegions = new ReadRegions();
        }

        public void EnteredChapter(short idx, int totalWordCount)
        {
            _readRegions.EnteredChapter(idx, totalWordCount);
        }

        public object Regions => _readRegions;

        public int TotalWordsRead => _readRegions.TotalWordsRead;

        public int ReadWords(int startPosition, int endPosition, bool flexibleTotalWords)
        {
            return _readRegions.ReadWords(startPosition, endPosition, flexibleTotalWords);
        }
    }
}

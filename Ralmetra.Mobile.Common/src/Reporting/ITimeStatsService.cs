/*
 * Declares saving audio listening time statistics.
 */
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common.Reporting
{
    public interface ITimeStatsService
    {
        void SaveAudioStats(TimeStats stats);
    }
}

/*
 * Adds reading-time queries to the time-stats mapping: seconds read in a date range, eight-day
 * word averages and today's totals, returned through out parameters.
 */
namespace Ralmetra.Reader.Db.Documents
{
    internal interface IStatsCacheRetriever : ITimeStatsMapping
    {
        int GetReadSeconds(System.DateTime from, System.DateTime to);
        void GetAvgWordDataInLast8Days(out double wordTimeProduct, out double timeWeighted, out double timeSum);
        void GetTodayData(out double todayTime, out double todayWords);
    }
}

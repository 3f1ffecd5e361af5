/*
 * Stats action panel exposing bar chart data, trend text, a comparison flag and an emptiness flag.
 */
using Ralmetra.Controls;

namespace Ralmetra.Dashboard.Panels;

public interface IUserStatsPanel : IActionPanel
{
    BarChart ChartData { get; }
    string TrendDisplay { get; }
    bool IsBetterThenLast { get; }
    bool IsEmpty { get;}
}

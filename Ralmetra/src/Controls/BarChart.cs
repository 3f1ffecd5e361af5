using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Controls;

/// <summary>
/// The data of a bar chart: one bar per entry, in order, each with its label and value; MaxValue
/// is the value of the highest bar (0 for a chart without bars), against which the bars scale.
/// </summary>
public class BarChart
{
    public BarChart(IEnumerable<BarChartEntry> entries)
    {
        Entries = entries.ToList();
        MaxValue = Entries.Count == 0 ? 0 : Entries.Max(entry => entry.Value);
    }

    public IReadOnlyList<BarChartEntry> Entries { get; }

    public double MaxValue { get; }
}

public record BarChartEntry(string Label, double Value);

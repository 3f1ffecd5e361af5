using System;
using System.Globalization;
using System.Linq;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// The user's reading time: a bar per day of the last week and the daily average against the
/// week before. With no reading in the last week the panel shows a prompt to choose books instead,
/// whose button opens the catalogue.
/// </summary>
public class UserStatsPanel : ActionPanel, IUserStatsPanel
{
    private const int DaysInWeek = 7;
    private const double SecondsInMinute = 60;

    private BarChart _chartData = new(Enumerable.Empty<BarChartEntry>());
    private string _trendDisplay = string.Empty;
    private bool _isBetterThenLast;
    private bool _isEmpty = true;

    public UserStatsPanel() : base(PanelPriority.VeryLow, PanelKind.Neutral, PanelAction.OpenCatalogue.Some())
    {
        ActionTitle = StringResources.ChooseBooks;
    }

    public BarChart ChartData
    {
        get => _chartData;
        private set => SetProperty(ref _chartData, value);
    }

    public string TrendDisplay
    {
        get => _trendDisplay;
        private set => SetProperty(ref _trendDisplay, value);
    }

    public bool IsBetterThenLast
    {
        get => _isBetterThenLast;
        private set => SetProperty(ref _isBetterThenLast, value);
    }

    public bool IsEmpty
    {
        get => _isEmpty;
        private set => SetProperty(ref _isEmpty, value);
    }

    /// <summary>
    /// The one panel is shared by every panel list, so it reads the stats again each time a list
    /// is built; it always shows, with the stats or with the prompt.
    /// </summary>
    public override bool CanShow()
    {
        Reload();
        return true;
    }

    private void Reload()
    {
        var secondsPerDay = IoCContainer.Instance.Resolve<ITimeStatsService>().StatsForPeriod(2 * DaysInWeek);
        double Minutes(int dayOffset) => secondsPerDay.TryGetValue(dayOffset, out var seconds) ? seconds / SecondsInMinute : 0;

        var lastWeek = Enumerable.Range(-(DaysInWeek - 1), DaysInWeek).ToList();
        var thisWeekAverage = lastWeek.Sum(Minutes) / DaysInWeek;
        var weekBeforeAverage = lastWeek.Sum(day => Minutes(day - DaysInWeek)) / DaysInWeek;

        ChartData = new BarChart(lastWeek.Select(day =>
            new BarChartEntry(DateTimeOffset.Now.AddDays(day).ToString("ddd", CultureInfo.CurrentCulture), Minutes(day))));
        TrendDisplay = string.Format(CultureInfo.CurrentCulture, " {0:0} {1} ", thisWeekAverage, StringResources.MinutesShort);
        IsBetterThenLast = thisWeekAverage >= weekBeforeAverage;
        IsEmpty = lastWeek.All(day => Minutes(day) <= 0);
    }
}

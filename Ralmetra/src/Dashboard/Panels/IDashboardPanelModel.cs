/*
 * Panel basics: priority, positive, negative or neutral kind, a CanShow check and a settable
 * in-progress flag.
 */
using System.Reactive.Subjects;

namespace Ralmetra.Dashboard.Panels;

public enum PanelKind
{
    Positive,
    Negative,
    Neutral
}

public enum PanelPriority
{
    /// <summary>
    /// Values are spaced by 10 and a smaller number means higher priority, so an ascending sort
    /// puts High (10) before VeryLow (40).
    /// </summary>
    High = 10,
    Medium = 20,
    Low = 30,
    VeryLow = 40
}

public interface IDashboardPanelModel
{
    PanelPriority Priority { get; }
    PanelKind Kind { get; }
    bool CanShow();
    bool InProgress { get; set; }
}

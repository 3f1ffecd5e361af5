using System;
using Optional;
using Ralmetra.Events.Dashboard;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// A panel with a title, a description and an optional action; it shows while its CanShow
/// condition holds (always, when none is given).
/// </summary>
public class InfoPanel : ActionPanel, IInfoPanel
{
    private readonly Func<bool> _canShow;
    private string _title = string.Empty;
    private string _description = string.Empty;

    public InfoPanel(PanelPriority priority, PanelKind kind, PanelAction action)
        : this(priority, kind, () => true, action.Some())
    {
    }

    public InfoPanel(PanelPriority priority, PanelKind kind, Func<bool> canShow)
        : this(priority, kind, canShow, Option.None<PanelAction>())
    {
    }

    public InfoPanel(PanelPriority priority, PanelKind kind, Func<bool> canShow, PanelAction action)
        : this(priority, kind, canShow, action.Some())
    {
    }

    private InfoPanel(PanelPriority priority, PanelKind kind, Func<bool> canShow, Option<PanelAction> action)
        : base(priority, kind, action)
    {
        _canShow = canShow ?? throw new ArgumentNullException(nameof(canShow));
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public override bool CanShow() => _canShow();
}

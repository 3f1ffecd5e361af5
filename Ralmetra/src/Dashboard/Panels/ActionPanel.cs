using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Events.Dashboard;

namespace Ralmetra.Dashboard.Panels;

/// <summary>
/// A dashboard panel with a button: executing its command emits the panel's action on
/// CommandRequest (DashboardPanelService forwards it as DashboardViewEvents.PanelActionRequested).
/// A panel without an action shows no button and requests nothing.
/// </summary>
public abstract class ActionPanel : BindableBase, IActionPanel
{
    private readonly Subject<PanelAction> _commandRequest = new();
    private string _actionTitle = string.Empty;
    private bool _inProgress;

    protected ActionPanel(PanelPriority priority, PanelKind kind, Option<PanelAction> action)
    {
        Priority = priority;
        Kind = kind;
        Action = action;
        Command = new DelegateCommand(OnCommand);
    }

    public PanelPriority Priority { get; }

    public PanelKind Kind { get; }

    public Option<PanelAction> Action { get; }

    public string ActionTitle
    {
        get => _actionTitle;
        set => SetProperty(ref _actionTitle, value);
    }

    public ICommand Command { get; }

    public IObservable<PanelAction> CommandRequest => _commandRequest.AsObservable();

    public bool InProgress
    {
        get => _inProgress;
        set => SetProperty(ref _inProgress, value);
    }

    public abstract bool CanShow();

    /// <summary>
    /// Requests the panel's action; subclasses that follow the work it starts add to this.
    /// </summary>
    protected virtual void OnCommand()
    {
        Action.MatchSome(_commandRequest.OnNext);
    }

    public override string ToString() => $"{GetType().Name} {Kind} {Priority} {Action}";
}

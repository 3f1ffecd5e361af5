/*
 * Dashboard panel with a settable action title, a command, and a CommandRequest stream of
 * PanelAction values.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Events.Dashboard;
using Prism.Commands;

namespace Ralmetra.Dashboard.Panels;

public interface IActionPanel : IDashboardPanelModel
{
    string ActionTitle { get; set; }
    ICommand Command { get; }
    IObservable<PanelAction> CommandRequest { get; }
}

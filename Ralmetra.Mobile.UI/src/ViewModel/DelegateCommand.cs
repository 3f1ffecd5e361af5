using System;
using Microsoft.Maui.Controls;

namespace Ralmetra.Mobile.UI.ViewModel;

/// <summary>
/// The view models' command: the action gets the command parameter; without a canExecute it can
/// always run.
/// </summary>
public class DelegateCommand : Command
{
    public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        : base(execute, canExecute ?? (_ => true))
    {
    }
}

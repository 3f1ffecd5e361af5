using System;

namespace Ralmetra.Mobile.UI.ViewModel;

/// <summary>
/// The view models' command with a typed parameter (an item of a list): the action gets the
/// command parameter as a T; without a canExecute it can always run.
/// </summary>
public class DelegateCommand<T> : DelegateCommand
{
    public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        : base(p => execute((T)p), canExecute == null ? null : p => canExecute((T)p))
    {
    }
}

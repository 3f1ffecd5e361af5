using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Dialogs;

/// <summary>
/// A dialog model whose buttons each give one result: the first button pressed gives the result
/// and completes the stream (a later press adds nothing).
/// </summary>
public abstract class SingleResultDialogModel<T> : BindableBase, IDialogModel<T>
{
    private readonly AsyncSubject<T> _result = new();

    public IObservable<T> ResultStream => _result.AsObservable();

    protected ICommand ResultCommand(T result) => new DelegateCommand(() => Close(result));

    protected void Close(T result)
    {
        if (_result.IsCompleted)
        {
            return;
        }

        _result.OnNext(result);
        _result.OnCompleted();
    }
}

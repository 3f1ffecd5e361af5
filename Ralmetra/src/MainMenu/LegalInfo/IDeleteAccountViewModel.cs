/*
 * Account deletion screen with cancel and delete commands, a CanDeleteAccount flag and a stream
 * that signals back navigation.
 */
using System.Reactive;
using System.Windows.Input;

namespace Ralmetra.MainMenu.LegalInfo
{
    public interface IDeleteAccountViewModel
    {
        ICommand CancelCommand { get; }
        ICommand DeleteAccountCommand { get; }
        IObservable<Unit> NavigateBackStream { get; }
        bool CanDeleteAccount { get; }
    }
}

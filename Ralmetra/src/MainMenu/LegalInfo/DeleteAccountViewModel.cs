using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Db.Settings;

namespace Ralmetra.MainMenu.LegalInfo
{
    /// <summary>
    /// The delete-account page: for a user signed in with a Ralmetra account, deleting asks for
    /// the password (the confirm-password dialog deletes the account and logs out); cancelling,
    /// or leaving the password dialog with its left button, goes back to the legal information.
    /// </summary>
    public class DeleteAccountViewModel : IDeleteAccountViewModel
    {
        private readonly IRalmetraDialogService _dialogService;
        private readonly Subject<Unit> _navigateBack = new();

        public DeleteAccountViewModel(IRalmetraDialogService dialogService, ISettingsReader settingsReader)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            if (settingsReader == null)
            {
                throw new ArgumentNullException(nameof(settingsReader));
            }

            CanDeleteAccount = settingsReader.GetSettings(c => c.IsSignedInWithRalmetra);
            CancelCommand = new DelegateCommand(() => _navigateBack.OnNext(Unit.Default));
            DeleteAccountCommand = new DelegateCommand(AskForPassword, () => CanDeleteAccount);
        }

        public ICommand CancelCommand { get; }

        public ICommand DeleteAccountCommand { get; }

        public IObservable<Unit> NavigateBackStream => _navigateBack.AsObservable();

        public bool CanDeleteAccount { get; }

        private void AskForPassword()
        {
            _dialogService.ShowConfirmPasswordDialog()
                .Where(result => result == PasswordActionResult.LeftButtonAction)
                .Subscribe(_ => _navigateBack.OnNext(Unit.Default));
        }
    }
}

/*
 * Backs the account settings screen with one command that signs the user out through the account
 * service.
 */
using System.Windows.Input;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Model.Settings
{
    public class AccountFragmentViewModel : RxViewModel, IAccountFragmentViewModel
    {
        private readonly IAccountService _accountService;

        public ICommand RemoveAudiobooksDataCommand { get; }

        public AccountFragmentViewModel(IAccountService accountService)
        {
            _accountService = accountService;
            // The command ignores its parameter and only calls Logout on the account service.
            RemoveAudiobooksDataCommand = new DelegateCommand(_ => RemoveAudiobooksData());
        }

        private void RemoveAudiobooksData()
        {
            _accountService.Logout();
        }
    }
}

/*
 * Main menu view model that raises property-change notifications. It offers commands for logout,
 * sync, sync until error, app settings, subscription menu, price list, help, recommending to
 * friends and legal information. Further commands cover error reporting, app rating and restoring
 * a subscription. It also has a settable view state and callbacks for becoming active and
 * inactive.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.MainMenu
{
    public interface IMainMenuModel : INotifyPropertyChanged
    {
        ICommand LogoutCommand { get; }

        ICommand SynchronizeCommand { get; }

        ICommand ShowAppSettingsCommand { get; }

        ICommand ShowSubscriptionMenuCommand { get; }

        ICommand ShowPriceListCommand { get; }

        ICommand ShowHelpCommand { get; }

        ICommand ShowRecommendToFriendsCommand { get; }

        ICommand ShowLegalInformationCommand { get; }
        ICommand ReportErrorCommand { get; }
        ICommand RateAppCommand { get; }
        ICommand NavigateToRestoreSubscriptionCommand { get; }

        MainMenuViewState ViewState { get; set; }

        void OnBecomeActive();

        void OnBecomeInActive();
        ICommand SynchronizeUntilErrorCommand { get; }
    }
}

/*
 * Describes the main menu view model. It holds bindable commands for logout, synchronization,
 * settings, subscription, price list, help, sharing, legal information, error reporting, rating
 * and restoring a subscription. It also has a settable ViewState and a pair of activation hooks.
 * Because it implements INotifyPropertyChanged, a bound view can follow ViewState changes.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.MainMenu
{
    public interface IMainMenuViewModel : INotifyPropertyChanged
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

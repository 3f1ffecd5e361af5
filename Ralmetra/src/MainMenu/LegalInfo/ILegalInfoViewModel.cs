/*
 * Legal info menu with commands for regulations, privacy policy, software licenses and the
 * delete-account view. It also exposes a stream of LegalInfoNavigation requests, whose four
 * members match those four destinations, and a CanDeleteAccount flag.
 */
using System.Windows.Input;

namespace Ralmetra.MainMenu.LegalInfo
{
    public interface ILegalInfoViewModel
    {
        ICommand ShowRegulationCommand { get; }
        ICommand ShowPrivacyPolicyCommand { get; }
        ICommand ShowSoftwareLicensesCommand { get; }
        IObservable<LegalInfoNavigation> NavigationRequestStream { get; }
        bool CanDeleteAccount { get; }
        ICommand OpenDeleteAccountViewCommand { get; }
    }

    public enum LegalInfoNavigation
    {
        Regulations,
        PrivacyPolicy,
        SoftwareLicenses,
        DeleteAccount
    }
}

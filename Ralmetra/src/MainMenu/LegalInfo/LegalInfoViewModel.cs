using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.MainMenu.LegalInfo
{
    /// <summary>
    /// The legal information list: regulations, privacy policy, software licenses and, for an
    /// activated device, deleting the account. Each entry asks the legal information screen to
    /// show its page.
    /// </summary>
    public class LegalInfoViewModel : ILegalInfoViewModel
    {
        private readonly Subject<LegalInfoNavigation> _navigationRequests = new();

        public LegalInfoViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            CanDeleteAccount = container.Resolve<ISettingsReader>().GetSettings(c => c.IsActivated);
            ShowRegulationCommand = new DelegateCommand(() => _navigationRequests.OnNext(LegalInfoNavigation.Regulations));
            ShowPrivacyPolicyCommand = new DelegateCommand(() => _navigationRequests.OnNext(LegalInfoNavigation.PrivacyPolicy));
            ShowSoftwareLicensesCommand = new DelegateCommand(() => _navigationRequests.OnNext(LegalInfoNavigation.SoftwareLicenses));
            OpenDeleteAccountViewCommand = new DelegateCommand(
                () => _navigationRequests.OnNext(LegalInfoNavigation.DeleteAccount),
                () => CanDeleteAccount);
        }

        public ICommand ShowRegulationCommand { get; }

        public ICommand ShowPrivacyPolicyCommand { get; }

        public ICommand ShowSoftwareLicensesCommand { get; }

        public IObservable<LegalInfoNavigation> NavigationRequestStream => _navigationRequests.AsObservable();

        public bool CanDeleteAccount { get; }

        public ICommand OpenDeleteAccountViewCommand { get; }
    }
}

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.MainMenu.Settings
{
    /// <summary>
    /// The country choice of the settings, on the common country list (Ralmetra.Mobile.I18n): switching to the
    /// other country resolves that country's server first; once resolved, the server address and
    /// the country are stored, the UI takes the country's language and CountryAddressResolvedStream
    /// tells the settings to restart the UI. When the address cannot be resolved, nothing changes
    /// and a toast says so.
    /// </summary>
    public class ChangeCountryViewModel : Ralmetra.Mobile.I18n.ChangeCountryViewModel, IChangeCountryViewModel
    {
        private readonly ISettingsReader _settingsReader;
        private readonly ISettingsWriter _settingsWriter;
        private readonly ICountryService _countryService;
        private readonly IDialogService _dialogService;
        private readonly Subject<Unit> _countryAddressResolved = new();
        private Country _changingTo;

        public ChangeCountryViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _settingsReader = container.Resolve<ISettingsReader>();
            _settingsWriter = container.Resolve<ISettingsWriter>();
            _countryService = container.Resolve<ICountryService>();
            _dialogService = container.Resolve<IDialogService>();

            SelectedCountry = _settingsReader.GetSettings(s => s.Country);
            SwitchToPolandCommand = new DelegateCommand(() => SwitchTo(Country.Poland));
            SwitchToGermanyCommand = new DelegateCommand(() => SwitchTo(Country.Germany));
            ChooseCountryStream.Subscribe(country => ResolveAndChange(country));
        }

        public ICommand SwitchToPolandCommand { get; }

        public ICommand SwitchToGermanyCommand { get; }

        public bool IsPolandSelected => _settingsReader.GetSettings(s => s.Country) == Country.Poland;

        public bool AreGermanySelected => _settingsReader.GetSettings(s => s.Country) == Country.Germany;

        public bool IsChangingToPoland => _changingTo == Country.Poland;

        public bool IsChangingToGermany => _changingTo == Country.Germany;

        public bool IsResolvingServerAddress => _changingTo != Country.Unknown;

        public IObservable<Unit> CountryAddressResolvedStream => _countryAddressResolved.AsObservable();

        private void SwitchTo(Country country)
        {
            if (IsResolvingServerAddress || _settingsReader.GetSettings(s => s.Country) == country)
            {
                return;
            }

            SelectedCountry = country;
            ChangeCountryCommand.Execute(null);
        }

        private async void ResolveAndChange(Country country)
        {
            SetChangingTo(country);
            var resolved = await Task.Run(() => _countryService.ResolveServerAddress(country));
            resolved.Match(
                serverConfig =>
                {
                    _settingsWriter.WriteSettings(c => c.SaveServerConfig(serverConfig));
                    _settingsWriter.WriteSettings(a => a.ChangeCountry(country));
                    _countryService.ChangeUiToCountry(country);
                    SetChangingTo(Country.Unknown);
                    RaisePropertyChanged(() => IsPolandSelected);
                    RaisePropertyChanged(() => AreGermanySelected);
                    _countryAddressResolved.OnNext(Unit.Default);
                },
                _ =>
                {
                    SelectedCountry = _settingsReader.GetSettings(s => s.Country);
                    SetChangingTo(Country.Unknown);
                    _dialogService.ShowToast(StringResources.CountryChangeResolveCommonError);
                });
        }

        private void SetChangingTo(Country country)
        {
            _changingTo = country;
            RaisePropertyChanged(() => IsChangingToPoland);
            RaisePropertyChanged(() => IsChangingToGermany);
            RaisePropertyChanged(() => IsResolvingServerAddress);
        }
    }
}

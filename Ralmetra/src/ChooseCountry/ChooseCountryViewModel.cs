using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.ChooseCountry;

/// <summary>
/// The country choice of a first start: the user picks a country in the country dialog, and going
/// on resolves that country's server, keeps server and country in the settings, turns the texts to
/// the country and starts the app again from the welcome screen. A country whose server cannot be
/// resolved is not kept.
/// </summary>
public class ChooseCountryViewModel : ViewModelBase, IChooseCountryViewModel
{
    private readonly IAppNavigationService _navigationService;
    private readonly ICountryService _countryService;
    private readonly ICountryChooseDialogService _countryChooseDialogService;
    private readonly ISettingsWriter _settingsWriter;
    private readonly IDialogService _dialogService;
    private readonly IAppIniter _appIniter;

    private Country? _chosenCountry;

    public ChooseCountryViewModel(IContainer container)
    {
        if (container is null) throw new ArgumentNullException(nameof(container));

        _navigationService = container.Resolve<IAppNavigationService>();
        _countryService = container.Resolve<ICountryService>();
        _countryChooseDialogService = container.Resolve<ICountryChooseDialogService>();
        _settingsWriter = container.Resolve<ISettingsWriter>();
        _dialogService = container.Resolve<IDialogService>();
        _appIniter = container.Resolve<IAppIniter>();

        ShowDialogCommand = new DelegateCommand(ShowDialog);
        GoNextCommand = new DelegateCommand(GoNext, () => ChosenCountry.HasValue).ObservesProperty(() => ChosenCountry);
    }

    public ICommand GoNextCommand { get; }

    public ICommand ShowDialogCommand { get; }

    public Country? ChosenCountry
    {
        get => _chosenCountry;
        private set => SetProperty(ref _chosenCountry, value);
    }

    private void ShowDialog()
    {
        _countryChooseDialogService.SelectCountry(CountryConvert.AvailableCountries)
            .Take(1)
            .ObserveOnUI()
            .Subscribe(country => ChosenCountry = country);
    }

    private void GoNext()
    {
        var country = ChosenCountry.Value;
        Observable.Start(() => _countryService.ResolveServerAddress(country))
            .SelectMany(resolved => resolved.HasValue ? OpenDatabaseFor(country).Select(_ => resolved) : Observable.Return(resolved))
            .RunInTaskObserveOnUI()
            .Subscribe(resolved => resolved.Match(
                serverConfig =>
                {
                    _settingsWriter.WriteSettings((IAppConfig config) => config.SaveServerConfig(serverConfig));
                    _settingsWriter.WriteSettings((IAccountSettings settings) => settings.ChangeCountry(country));
                    _countryService.ChangeUiToCountry(country);
                    _navigationService.ResetNavigationStack(Constants.Views.WelcomeView).Subscribe();
                },
                _ => _dialogService.ShowToast(StringResources.CountryChangeResolveCommonError)));
    }

    /// <summary>
    /// A first start shows the choice before the database is opened: the chosen country becomes the
    /// default of the new database, which the app's start then opens, so the settings can be written.
    /// </summary>
    private IObservable<System.Reactive.Unit> OpenDatabaseFor(Country country)
    {
        _countryService.ChangeUiToCountry(country);
        return _appIniter.PreInit();
    }
}

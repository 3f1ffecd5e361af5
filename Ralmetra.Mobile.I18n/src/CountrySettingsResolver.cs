/*
 * Works out which country's server settings the app should use, through three reactive entry
 * points: automatic detection, login credentials, and a change driven by the user. Resolve and
 * ChangeCountry emit EmptySettings when the candidate matches the caller's current ISO code. If
 * the shelf holds downloaded fragments, a switch first asks the user, who can decline. Server
 * lookups run inside Observable.Create behind a progress dialog, and failed lookups during
 * detection show a retry dialog instead of an error. Subclasses supply only the country-choice
 * view used when detection yields Unknown.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.IoC;
using ReactiveUI;

namespace Ralmetra.Mobile.I18n
{
    public abstract class CountrySettingsResolver : ICountrySettingsResolver
    {
        protected const string ResolverClientUrl = "https://www.ebookstore.example/svc/auth/api";

        protected string ResolverClientUserName()
        {
            var valueBytes = Convert.FromBase64String("UExBQ0VIT0xERVJfVVNFUg==");
            return Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Length);
        }

        protected string ResolverClientPassword()
        {
            var valueBytes = Convert.FromBase64String("UExBQ0VIT0xERVJfUEFTU1dPUkQ=");
            return Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Length);
        }

        private readonly IDialogService _dialogService;
        private readonly ICountryLocator _countryLocator;
        private readonly ICountryChooseDialogService _countryDialogService;
        private readonly IBookShelfService _shelfManager;
        private readonly ICountrySettingsService _countrySettingsService;

        /// <summary>
        /// Dependencies are resolved eagerly from the container, so each service must be registered
        /// before a resolver is constructed.
        /// </summary>
        protected CountrySettingsResolver(IContainer container)
        {
            _dialogService = container.Resolve<IDialogService>();
            _countryDialogService = container.Resolve<ICountryChooseDialogService>();
            _countryLocator = container.Resolve<ICountryLocator>();
            _shelfManager = container.Resolve<IBookShelfService>();
            _countrySettingsService = container.Resolve<ICountrySettingsService>();
        }

        /// <summary>
        /// If detection emits Unknown, the user's choice from the subclass view replaces it before
        /// the comparison with currentCountry. If DetectCountry is empty, as in BaseCountryLocator,
        /// nothing is emitted.
        /// </summary>
        public IObservable<CountrySettings> Resolve(string currentCountry)
        {
            return _countryLocator
                .DetectCountry()
                .SelectMany(simCountry => CheckIfCountryIsAvailable(simCountry))
                .SelectMany(detectedCountry => CheckCountryChange(detectedCountry, currentCountry));
        }

        /// <summary>
        /// Settings come from the server for these credentials and are then checked against
        /// currentCountry.
        /// </summary>
        public IObservable<CountrySettings> ResolveByUser(string currentCountry, string userName, string password)
        {
            return ResolveCountrySettingsByUser(userName, password)
                .SelectMany(settings =>
                {
                    // When the country is unchanged, the server's settings pass through as they
                    // are, not as EmptySettings, so the caller still receives them.
                    if (settings.Country == currentCountry) 
                        return Observable.Return(settings);

                    // With nothing downloaded there is nothing to lose, so the switch needs no
                    // confirmation.
                    if (!_shelfManager.HasDownloadedFragments) 
                        return Observable.Return(settings);

                    return _dialogService.ShowMessageDialog(StringResources.CountryChangeLoginFragmentRemovalWarning, StringResources.Yes, StringResources.No)
                        .SelectMany(res =>
                        {
                            if (res == DialogResult.Positive)
                            {
                                _shelfManager.RemoveAllFragments();
                            }

                            // Declining keeps the fragments and yields EmptySettings. On acceptance
                            // the fragments are removed before the settings are emitted.
                            return Observable.Return(res == DialogResult.Positive ? settings : CountrySettings.EmptySettings);
                        });
                }); 
        }

        private IObservable<CountrySettings> ResolveCountrySettingsByUser(string userName, string password)
        {
            // Exceptions from the service surface as OnError on the returned stream. Unlike
            // ResolveCountryServer, this path has no retry dialog.
            return Observable.Create<CountrySettings>(async obs =>
            {
                try
                {
                    obs.OnNext(await _countrySettingsService.ResolveCountrySettingsByUser(userName, password));
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }

                return Disposable.Empty;
            });
        }

        public IObservable<CountrySettings> ChangeCountry(string currentCountry)
        {
            // Throttle on the main-thread scheduler keeps only the last selection made within 600
            // ms, so rapid repeated picks trigger a single change, delayed by those 600 ms.
            return _countryDialogService
                .SelectCountry(CountryConvert.AvailableCountries)
                .Throttle(TimeSpan.FromMilliseconds(600), RxApp.MainThreadScheduler)
                .SelectMany(selectedCountry => OnCountrySelected(selectedCountry, currentCountry));
        }

        private IObservable<CountrySettings> OnCountrySelected(Country selectedCountry, string currentCountry)
        {
            // Choosing the current country yields EmptySettings. ToISOCode throws for Unknown, so
            // the dialog must emit a mapped country.
            if (currentCountry == CountryConvert.ToISOCode(selectedCountry))
            {
                return Observable.Return(CountrySettings.EmptySettings);
            }

            if (_shelfManager.HasDownloadedFragments)
            {
                // ask user to continue
                return _dialogService
                    .ShowMessageDialog(StringResources.CountryChangeSettingsFragmentRemovalWarning, StringResources.Yes, StringResources.No)
                    .SelectMany(dialogResult => OnUserAction(selectedCountry, dialogResult));
            }
            // With no fragments to lose, the change starts at once, without a confirmation dialog.
            return ChangeCountry(selectedCountry);
        }

        private IObservable<CountrySettings> ChangeCountry(Country selectedCountry)
        {
            return Observable.Create<CountrySettings>(async obs =>
            {
                try
                {
                    // Fragments are removed before the server is asked, so they are gone even if
                    // the lookup then fails. The finally block hides the progress dialog on either
                    // outcome.
                    _dialogService.ShowProgressDialog(StringResources.CountryChangeProgressTitle,
                        StringResources.CountryChangeProgressMessage);
                    _shelfManager.RemoveAllFragments();
                    var serverSettings =
                        await _countrySettingsService.ResolveCountrySettings(selectedCountry);
                    obs.OnNext(serverSettings);
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
                finally
                {
                    _dialogService.HideProgressDialog();
                }

                return Disposable.Empty;
            });
        }

        private IObservable<CountrySettings> OnUserAction(Country selectedCountry, DialogResult dialogResult)
        {
            // Any answer other than Positive cancels, yields EmptySettings and leaves the
            // fragments in place.
            if (dialogResult != DialogResult.Positive)
                return Observable.Return(CountrySettings.EmptySettings);

            return ChangeCountry(selectedCountry);
        }

        private IObservable<Country> CheckIfCountryIsAvailable(Country country)
        {
            // Unknown opens the subclass's choose view; a known country passes through as a single
            // value.
            return country == Country.Unknown ? ShowCountryChooseView() : Observable.Return(country);
        }

        /// <summary>
        /// Subclasses show a UI for picking a country and emit the choice; this runs only when
        /// detection yields Unknown.
        /// </summary>
        protected abstract IObservable<Country> ShowCountryChooseView();

        private IObservable<CountrySettings> CheckCountryChange(Country detectedCountry, string currentCountry)
        {
            // With no current country, the settings are resolved directly, with no comparison and
            // no fragment dialog.
            if (string.IsNullOrEmpty(currentCountry))
            {
                return TryToResolveCountryServer(detectedCountry);
            }

            // For example, currentCountry "PL" and detected Poland give EmptySettings, which means
            // the present settings are kept.
            if (currentCountry == CountryConvert.ToISOCode(detectedCountry))
            {
                return Observable.Return(CountrySettings.EmptySettings);
            }

            if (_shelfManager.HasDownloadedFragments)
            {
                // ask user to continue
                return _dialogService.ShowMessageDialog(StringResources.CountryChangeInitFragmentRemovalWarning, StringResources.Yes,
                        StringResources.No)
                    .SelectMany(dialogResult =>
                    {
                        // Positive removes the fragments before resolving; any other answer keeps
                        // them and yields EmptySettings.
                        if (dialogResult == DialogResult.Positive)
                            _shelfManager.RemoveAllFragments();

                        if (dialogResult != DialogResult.Positive)
                            return Observable.Return(CountrySettings.EmptySettings);

                        return TryToResolveCountryServer(detectedCountry);
                    });
            }
            return TryToResolveCountryServer(detectedCountry);
        }

        private IObservable<CountrySettings> TryToResolveCountryServer(Country country)
        {
            // A null from ResolveCountryServer marks a failed lookup. The error dialog then calls
            // back into this method, so the user can retry without limit until settings arrive.
            return ResolveCountryServer(country)
                .SelectMany(settings =>
                {
                    // handle error from server resolving
                    return settings == null ?
                        ShowResolveCountryServerError(country) : 
                        Observable.Return(settings);
                });
        }

        private IObservable<CountrySettings> ShowResolveCountryServerError(Country country)
        {
            // The dialog offers only Retry, so whatever it emits starts another attempt for the
            // same country.
            return _dialogService.ShowMessageDialog(StringResources.CountryChangeResolveCommonError, StringResources.Retry)
                .SelectMany(_ => TryToResolveCountryServer(country));
        }

        private IObservable<CountrySettings> ResolveCountryServer(Country country)
        {
            return Observable.Create<CountrySettings>(async obs =>
            {
                try
                {
                    // The progress dialog shows during the request, and the finally block hides it
                    // whether the call succeeds or throws.
                    _dialogService.ShowProgressDialog(string.Empty, StringResources.please_wait);
                    var config = await _countrySettingsService.ResolveCountrySettings(country);
                    obs.OnNext(config);
                }
                catch (Exception)
                {
                    // error is handled one level up
                    obs.OnNext(null);
                }
                finally
                {
                    _dialogService.HideProgressDialog(); 
                }

                return Disposable.Empty;
            });
        }
    }
}

/*
 * Backs a country-selection screen. It lists the available countries with localized names and,
 * when the change command runs, publishes SelectedCountry on ChooseCountryStream. The view sets
 * SelectedCountry before it executes the command.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.UI.Model;
using Ralmetra.Mobile.UI.ViewModel;
using System;
using Ralmetra.Mobile.UI;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.I18n
{
    public interface IChangeCountryViewModel : IRxViewModel
    {
        List<CountryListItem> AvailableCountries { get; set; }
        ICommand ChangeCountryCommand { get; }
        IObservable<Country> ChooseCountryStream { get; }
        Country SelectedCountry { get; set; }
    }

    public class ChangeCountryViewModel : RxViewModel, IChangeCountryViewModel
    {
        /// <summary>
        /// This is a plain Subject, so only subscribers present when the command runs receive the
        /// choice; nothing is replayed.
        /// </summary>
        private readonly ISubject<Country> _chooseCountrySubject = new Subject<Country>();
        private List<CountryListItem> _availableCountries;

        public ChangeCountryViewModel()
        {
            // Each item captures its localized name once, when the view model is constructed.
            var countries = CountryConvert.AvailableCountries.Select(country => new CountryListItem(country.LocalizedName(), country)).ToList();

            AvailableCountries = countries;

            ChangeCountryCommand = new DelegateCommand(_ =>
            {
                // Unknown is the default when nothing has been chosen; in that case nothing is
                // published and the command does nothing.
                if (SelectedCountry != Country.Unknown)
                    _chooseCountrySubject.OnNext(SelectedCountry);
            });
        }

        public List<CountryListItem> AvailableCountries
        {
            get { return _availableCountries; }
            set
            {
                _availableCountries = value; 
                // Raises a change notification so that a bound list refreshes when the list is
                // replaced.
                RaisePropertyChanged(() => AvailableCountries);
            }
        }

        public ICommand ChangeCountryCommand { get; }

        public IObservable<Country> ChooseCountryStream => _chooseCountrySubject.AsObservable();

        public Country SelectedCountry { get; set; }
    }
}

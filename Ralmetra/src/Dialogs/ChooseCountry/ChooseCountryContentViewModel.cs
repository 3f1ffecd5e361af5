using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.Dialogs.ChooseCountry;

/// <summary>
/// The country choice dialog: a choice ends it with that country; closing it without one ends it
/// with None.
/// </summary>
public class ChooseCountryContentViewModel : IChooseCountryContentViewModel
{
    private readonly AsyncSubject<Option<Country>> _result = new();

    public ChooseCountryContentViewModel()
    {
        ChoosePolandCommand = new DelegateCommand(() => Choose(Country.Poland.Some()));
        ChooseGermanyCommand = new DelegateCommand(() => Choose(Country.Germany.Some()));
    }

    public ICommand ChoosePolandCommand { get; }

    public ICommand ChooseGermanyCommand { get; }

    public IObservable<Option<Country>> ResultStream => _result.AsObservable();

    /// <summary>
    /// The dialog was closed without a choice.
    /// </summary>
    public void Dismiss() => Choose(Option.None<Country>());

    private void Choose(Option<Country> country)
    {
        _result.OnNext(country);
        _result.OnCompleted();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Mopups.Interfaces;
using Optional;
using Ralmetra.Dialogs.ChooseCountry;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.ChooseCountry;

/// <summary>
/// The app's country choice: the country dialog as a popup, closed once answered. A country the
/// caller does not offer, or no choice, gives nothing.
/// </summary>
public class CountryChooseDialogService : ICountryChooseDialogService
{
    private readonly IPopupNavigation _popups;

    public CountryChooseDialogService(IPopupNavigation popups)
    {
        _popups = popups ?? throw new ArgumentNullException(nameof(popups));
    }

    public IObservable<Country> SelectCountry(IEnumerable<Country> source)
    {
        var offered = source.ToList();
        return Observable.Defer(() =>
        {
            var content = new ChooseCountryContentViewModel();
            var dialog = new ChooseCountryDialogView(content);
            return Observable.FromAsync(() => _popups.PushAsync(dialog))
                .SelectMany(_ => content.ResultStream)
                .SelectMany(async choice =>
                {
                    if (_popups.PopupStack.Contains(dialog))
                    {
                        await _popups.RemovePageAsync(dialog);
                    }

                    return choice;
                })
                .SelectMany(choice => choice.Filter(offered.Contains).ToEnumerable());
        });
    }
}

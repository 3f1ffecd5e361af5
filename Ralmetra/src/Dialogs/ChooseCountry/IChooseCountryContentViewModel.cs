/*
 * Country dialog model whose result is Option<Country>, with one command each for Poland and
 * Germany.
 */
using System.Windows.Input;
using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.Dialogs.ChooseCountry;

public interface IChooseCountryContentViewModel : IDialogModel<Option<Country>>
{
    ICommand ChoosePolandCommand { get; }
    ICommand ChooseGermanyCommand { get; }
}

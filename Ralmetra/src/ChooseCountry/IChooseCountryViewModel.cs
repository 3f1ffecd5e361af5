/*
 * Read-only view of the country choice: commands to open the dialog and go on, and the chosen
 * country.
 */
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.ChooseCountry;

public interface IChooseCountryViewModel
{
    ICommand GoNextCommand { get; }

    ICommand ShowDialogCommand { get; }

    Country? ChosenCountry { get; }
}

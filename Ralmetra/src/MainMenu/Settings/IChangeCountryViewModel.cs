/*
 * Country switch between Poland and Germany. It has a command per country and flags for the
 * selected country and for a change in progress. It also has a flag while the server address
 * resolves and a stream that signals when it has resolved.
 */
using System.Reactive;
using System.Windows.Input;

namespace Ralmetra.MainMenu.Settings
{
    public interface IChangeCountryViewModel
    {
        ICommand SwitchToPolandCommand { get; }

        ICommand SwitchToGermanyCommand { get; }

        bool IsPolandSelected { get; }

        bool AreGermanySelected { get; }

        bool IsChangingToPoland { get; }

        bool IsChangingToGermany { get; }

        bool IsResolvingServerAddress { get; }

        IObservable<Unit> CountryAddressResolvedStream { get; }
    }
}

/*
 * Groups the item-tap, retry and publication-options commands into a reusable contract.
 */
using System.Windows.Input;

namespace Ralmetra.Search;

public interface ISearchViewModelCommands
{
    ICommand SearchItemTappedCommand { get; }
    ICommand RetryCommand { get; }
    ICommand ShowPublicationOptionsCommand { get; }
}

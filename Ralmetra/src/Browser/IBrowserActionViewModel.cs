/*
 * Contract for the view model of an in-app web page: it exposes the title, a nullable page source,
 * a transparency flag and commands to close, load the target URL, refresh and react to navigation.
 * It also exposes an optional catalogue JavaScript proxy, a command for messages coming back from
 * the page, and Clear and ClearSubscriptions calls for resetting it.
 */
using System.Windows.Input;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.ViewModels;

namespace Ralmetra.Browser;

public interface IBrowserActionViewModel : IViewModelBase
{
    string Title { get; }

    HybridWebViewSource? Source { get; }

    bool UseTransparentBackground { get; }

    ICommand CloseViewCommand { get; }

    ICommand LoadTargetUrlCommand { get; }

    ICommand RefreshCommand { get; }

    ICommand NavigatedCommand { get; }

    void Clear();

    void ClearSubscriptions();

    ICatalogueJavaScriptProxy? JavaScriptProxy { get; }

    ICommand JavaScriptMessageReceivedCommand { get; }

    bool IsInjectingAppProxy { get; }
}

/*
 * Declares a price list shown in a hybrid web view. It exposes the URL source, a JavaScript proxy,
 * and commands for web navigation events, messages from JavaScript, refresh and going back. The
 * loading and fatal-error flags are the only settable members, so the web view state can be
 * written from outside.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Catalogue;
using Ralmetra.Controls;

namespace Ralmetra.PriceList
{
    public interface IPriceListViewModel : INotifyPropertyChanged
    {
        ICommand GoBackCommand { get; }
        ICommand JavaScriptMessageReceivedCommand { get; }
        ICommand WebNavigatedCommand { get; }
        ICommand WebNavigatingCommand { get; }
        ICommand RefreshCommand { get; }
        string Title { get; }
        UrlHybridWebViewSource UrlSource { get; }
        bool IsActivating { get; }
        bool InProgress { get; }
        bool IsWebViewFatalError { get; set; }
        bool IsWebViewLoading { get; set; }
        ICatalogueJavaScriptProxy JavaScriptProxy { get; }
    }
}

/*
 * Declares a web-view sign-in screen. It supplies the URL source and a JavaScript proxy, receives
 * navigation and script messages through commands, and exposes loading, fatal-error, progress and
 * activation flags, of which IsWebViewFatalError and IsWebViewLoading are settable by the view.
 */
using System.Windows.Input;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.SignIn
{
    public interface IOperatorLoginViewModel
    {
        ICommand GoBackCommand { get; }
        ICommand JavaScriptMessageReceivedCommand { get; }
        ICommand WebNavigatedCommand { get; }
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

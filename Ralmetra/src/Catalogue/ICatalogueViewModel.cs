/*
 * Contract for the catalogue web screen: a URL source, a JavaScript proxy with a command for its
 * messages, back, refresh, navigation and info commands, and loading, progress, content and
 * fatal-error flags. Changes are announced through PropertyChanged, and the view model is
 * disposable.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Controls;

namespace Ralmetra.Catalogue;

public interface ICatalogueViewModel : INotifyPropertyChanged, IDisposable
{
    bool CanGoBack { get; }

    ICommand GoBackCommand { get; }

    string Title { get; }

    ICommand RefreshCommand { get; }

    /// <summary>
    /// Settable, so the page source can be replaced from outside.
    /// </summary>
    UrlHybridWebViewSource UrlSource { get; set; }

    ICatalogueJavaScriptProxy JavaScriptProxy { get; }

    ICommand JavaScriptMessageReceivedCommand { get; }

    ICommand WebNavigatedCommand { get; }

    ICommand WebNavigatingCommand { get; }

    bool IsLoading { get; set; }

    bool ShowContent { get; }

    bool ShowProgress { get; }

    bool IsInjectingAppProxy { get; set; }

    bool IsFatalError { get; set; }

    bool OnBackButtonPressed();

    bool CanShowInfo { get; }

    ICommand ShowInfoCommand { get; }
}

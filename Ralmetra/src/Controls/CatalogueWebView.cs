using System;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The web view of the catalogue's pages (and the app's other web screens), with the page
/// script's bridge: after each page has loaded, a page that has no HybridWebViewJavaScriptBridge
/// from the platform's web view gets one whose postMessage sends the text as a navigation to the
/// bridge's own address; that navigation is cancelled and its text handed to
/// JavaScriptMessageReceivedCommand. Loading (IsLoading) lasts
/// from a page's navigating to its navigated; a failed or timed-out page sets IsFatalError. With
/// EnableAppModeHideLoader, a page in app mode that the loaded page opens itself keeps IsLoading
/// off, since the catalogue's page shows its own loader then; a new Source loads with it.
/// NavigatingCommand and NavigatedCommand get the page's address. With IsTouchEnabled off, touches
/// do not reach the page.
/// </summary>
public class CatalogueWebView : HybridWebView
{
    public const string BridgeMessageUrl = "hybridwebview://message?";
    private const string AppModeQuery = "appMode=true";

    private const string BridgeScript =
        "(function(){if(window.HybridWebViewJavaScriptBridge){return;}" +
        "window.HybridWebViewJavaScriptBridge={postMessage:function(m){window.location.href='" + BridgeMessageUrl + "'+encodeURIComponent(m);}};" +
        "})();";

    public static readonly BindableProperty NavigatingCommandProperty =
        BindableProperty.Create(nameof(NavigatingCommand), typeof(ICommand), typeof(CatalogueWebView));

    public static readonly BindableProperty NavigatedCommandProperty =
        BindableProperty.Create(nameof(NavigatedCommand), typeof(ICommand), typeof(CatalogueWebView));

    private bool _sourceLoaded;

    public CatalogueWebView()
    {
        Navigating += OnNavigating;
        Navigated += OnNavigated;
    }

    public bool EnableAppModeHideLoader { get; set; }

    public ICommand NavigatingCommand
    {
        get => (ICommand)GetValue(NavigatingCommandProperty);
        set => SetValue(NavigatingCommandProperty, value);
    }

    public ICommand NavigatedCommand
    {
        get => (ICommand)GetValue(NavigatedCommandProperty);
        set => SetValue(NavigatedCommandProperty, value);
    }

    /// <summary>
    /// Lets go of the platform's web view when the screen is disposed; the events of the pages
    /// no longer reach the commands.
    /// </summary>
    public void DisposeHandler()
    {
        Navigating -= OnNavigating;
        Navigated -= OnNavigated;
        Handler?.DisconnectHandler();
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == SourceProperty.PropertyName)
        {
            _sourceLoaded = false;
        }
    }

    private void OnNavigating(object sender, WebNavigatingEventArgs e)
    {
        if (e.Url?.StartsWith(BridgeMessageUrl, StringComparison.Ordinal) == true)
        {
            e.Cancel = true;
            OnJavaScriptMessageReceived(Uri.UnescapeDataString(e.Url.Substring(BridgeMessageUrl.Length)));
            return;
        }

        IsFatalError = false;
        IsLoading = !(EnableAppModeHideLoader && _sourceLoaded && e.Url?.Contains(AppModeQuery) == true);
        Execute(NavigatingCommand, e.Url);
    }

    private void OnNavigated(object sender, WebNavigatedEventArgs e)
    {
        if (e.Url?.StartsWith(BridgeMessageUrl, StringComparison.Ordinal) == true)
        {
            return;
        }

        IsLoading = false;
        IsFatalError = e.Result is WebNavigationResult.Failure or WebNavigationResult.Timeout;
        if (e.Result == WebNavigationResult.Success)
        {
            _sourceLoaded = true;
            Eval(BridgeScript);
        }

        Execute(NavigatedCommand, e.Url);
    }

    private static void Execute(ICommand command, string parameter)
    {
        if (command?.CanExecute(parameter) == true)
        {
            command.Execute(parameter);
        }
    }
}

using System;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Ralmetra.Controls;

/// <summary>
/// The app's web views as the platform's web view shows them (Ralmetra.Droid's HybridWebViewRenderer and its
/// family): the renderer loads Source, runs the scripts given to Eval, goes back on GoBack, and
/// reports the page back here. A page's script posts text through the renderer's bridge
/// (HybridWebViewJavaScriptBridge.postMessage), which reaches JavaScriptMessageReceivedCommand.
/// Loading (IsLoading) lasts from a page's start to its end; a page that failed to load sets
/// IsFatalError. With IsTouchEnabled off, touches do not reach the page.
/// </summary>
public class HybridWebView : WebView
{
    public static readonly BindableProperty IsFatalErrorProperty =
        BindableProperty.Create(nameof(IsFatalError), typeof(bool), typeof(HybridWebView), false);

    public static readonly BindableProperty IsLoadingProperty =
        BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(HybridWebView), false);

    public static readonly BindableProperty IsTouchEnabledProperty =
        BindableProperty.Create(nameof(IsTouchEnabled), typeof(bool), typeof(HybridWebView), true,
            propertyChanged: (bindable, _, value) => ((HybridWebView)bindable).InputTransparent = !(bool)value);

    public static readonly BindableProperty JavaScriptMessageReceivedCommandProperty =
        BindableProperty.Create(nameof(JavaScriptMessageReceivedCommand), typeof(ICommand), typeof(HybridWebView));

    public bool IsFatalError
    {
        get => (bool)GetValue(IsFatalErrorProperty);
        set => SetValue(IsFatalErrorProperty, value);
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    public bool IsTouchEnabled
    {
        get => (bool)GetValue(IsTouchEnabledProperty);
        set => SetValue(IsTouchEnabledProperty, value);
    }

    public ICommand JavaScriptMessageReceivedCommand
    {
        get => (ICommand)GetValue(JavaScriptMessageReceivedCommandProperty);
        set => SetValue(JavaScriptMessageReceivedCommandProperty, value);
    }

    /// <summary>
    /// A script to run in the page (raised by Eval).
    /// </summary>
    public event EventHandler<EvalRequested> EvalRequested
    {
        add => ((IWebViewController)this).EvalRequested += value;
        remove => ((IWebViewController)this).EvalRequested -= value;
    }

    /// <summary>
    /// A step back in the page's history (raised by GoBack).
    /// </summary>
    public event EventHandler GoBackRequested
    {
        add => ((IWebViewController)this).GoBackRequested += value;
        remove => ((IWebViewController)this).GoBackRequested -= value;
    }

    /// <summary>
    /// A line the page wrote to its console.
    /// </summary>
    public event EventHandler<string> ConsoleMessageReceived;

    /// <summary>
    /// A resource the page asks for (its address).
    /// </summary>
    public event EventHandler<AndroidShouldInterceptRequestedEventArgs> AndroidShouldInterceptRequested;

    /// <summary>
    /// The platform's web view has been laid out (its page is shown).
    /// </summary>
    public event EventHandler LayoutFinished;

    public void OnJavaScriptMessageReceived(string message)
    {
        if (JavaScriptMessageReceivedCommand?.CanExecute(message) == true)
        {
            JavaScriptMessageReceivedCommand.Execute(message);
        }
    }

    public void OnCanGoBackChanged(bool canGoBack) => ((IWebViewController)this).CanGoBack = canGoBack;

    public void OnIsFatalErrorChanged(bool isFatalError) => IsFatalError = isFatalError;

    public void OnIsLoadingChanged(bool isLoading) => IsLoading = isLoading;

    public void OnConsoleMessageReceived(string message) => ConsoleMessageReceived?.Invoke(this, message);

    public AndroidShouldInterceptRequestedEventArgs OnAndroidShouldInterceptRequested(string url)
    {
        var args = new AndroidShouldInterceptRequestedEventArgs(url);
        AndroidShouldInterceptRequested?.Invoke(this, args);
        return args;
    }

    public void OnLayoutFinished() => LayoutFinished?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The page at the address starts loading (WebView's Navigating).
    /// </summary>
    public void OnNavigating(string url) => ((IWebViewController)this).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, Source, url));

    /// <summary>
    /// The page at the address has loaded (WebView's Navigated), failed when IsFatalError was set
    /// while it loaded.
    /// </summary>
    public void OnNavigated(string url) =>
        ((IWebViewController)this).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, Source, url,
            IsFatalError ? WebNavigationResult.Failure : WebNavigationResult.Success));
}

/// <summary>
/// A resource a page of a hybrid web view asks for: its address.
/// </summary>
public class AndroidShouldInterceptRequestedEventArgs : EventArgs
{
    public AndroidShouldInterceptRequestedEventArgs(string url) => Url = url;

    public string Url { get; }
}

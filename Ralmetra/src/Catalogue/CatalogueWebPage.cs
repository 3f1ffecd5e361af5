using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using ImageButton = Ralmetra.Controls.ImageButton;

namespace Ralmetra.Catalogue;

/// <summary>
/// A page of the catalogue's web screens (price list, operator sign-in, in-app browser,
/// subscription), built in code over its view model: a toolbar with back and the view model's
/// Title, and the catalogue web view on the view model's page, whose script messages and
/// navigations go to the view model's commands. The scripts of the view model's proxy run in the
/// web view while the page lives. Back (the toolbar's or the device's) runs the back command.
/// </summary>
public class CatalogueWebPage : ContentPage, IDisposable
{
    private readonly IDisposable _evals;
    private readonly ICommand _goBackCommand;

    protected CatalogueWebPage(object viewModel, ICatalogueJavaScriptProxy javaScriptProxy, ICommand goBackCommand,
        string sourcePath, string navigatedCommandPath)
    {
        _goBackCommand = goBackCommand;
        NavigationPage.SetHasNavigationBar(this, false);

        var back = new ImageButton { ImageSource = "icon_darkgrey_arrowleft" };
        back.SetDynamicResource(StyleProperty, "ToolbarImageButton");
        back.Command = goBackCommand;
        Automation.SetUiId(back, UiId.GoBackButton);
        var title = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
        title.SetDynamicResource(StyleProperty, "ToolbarHeaderLabel");
        title.SetBinding(Label.TextProperty, "Title");

        WebView = new CatalogueWebView();
        WebView.SetBinding(Microsoft.Maui.Controls.WebView.SourceProperty, sourcePath);
        WebView.SetBinding(CatalogueWebView.JavaScriptMessageReceivedCommandProperty, "JavaScriptMessageReceivedCommand");
        WebView.SetBinding(CatalogueWebView.NavigatedCommandProperty, navigatedCommandPath);
        Progress = new ActivityIndicator { IsRunning = true, IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        var content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        content.Add(new HorizontalStackLayout { Children = { back, title } }, 0, 0);
        content.Add(WebView, 0, 1);
        content.Add(Progress, 0, 1);
        Content = content;
        BindingContext = viewModel;

        _evals = javaScriptProxy.EvalStream.RunInUIObserveOnUI().Subscribe(WebView.Eval);
    }

    public CatalogueWebView WebView { get; }

    /// <summary>
    /// Over the web view; the page binds what it shows to its view model's progress.
    /// </summary>
    protected ActivityIndicator Progress { get; }

    protected override bool OnBackButtonPressed()
    {
        if (_goBackCommand.CanExecute(null))
        {
            _goBackCommand.Execute(null);
        }

        return true;
    }

    public virtual void Dispose()
    {
        _evals.Dispose();
        WebView.DisposeHandler();
    }
}

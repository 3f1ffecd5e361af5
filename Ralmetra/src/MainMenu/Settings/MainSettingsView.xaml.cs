/*
 * Shows the main settings popup, using the toolbar color for light or dark theme as its
 * background. The constructor adds a full-screen padding behavior to the content grid unless the
 * screen info reports system padding in popups. While the page is visible, each AppTheme event
 * re-applies the background color. On disappearing it drops that subscription, clears the grid's
 * behaviors and disposes Parallax. On iOS, each size change sets the grid's margin from the
 * safe-area insets.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Ralmetra.Controls;
using Ralmetra.Controls.Behavior;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Mopups.Animations;
using Mopups.Animations.Base;
using Mopups.Enums;
using Mopups.Pages;
using Optional;
using System.Reactive.Linq;
using Ralmetra.Controls.Effects;
using Ralmetra.MainMenu.Settings;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Color = Microsoft.Maui.Graphics.Color;

namespace Ralmetra.MainMenu.Settings;

/// <summary>
/// Class holds Settings User control logic.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainSettingsView : RalmetraPopupPage
{
    /// <summary>
    /// Yields none when BindingContext is null or not an IMainSettingsViewModel, so callers act
    /// only when a view model is present.
    /// </summary>
    private Option<IMainSettingsViewModel> ViewModel => (BindingContext as IMainSettingsViewModel).SomeNotNull();

    /// <summary>
    /// Assigning a new disposable disposes the previous one, so repeated OnAppearing calls never
    /// stack subscriptions.
    /// </summary>
    private readonly SerialDisposable _appThemeSubscription = new();

    public MainSettingsView(MainSettingsViewModel viewModel)
    {
        BindingContext = viewModel;

        InitializeComponent();

        var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

        this.SetAppThemeColor(BackgroundColorProperty, Theme.LightColors.ToolbarColor, Theme.DarkColors.ToolbarColor);

        if (screenInfo.UseSystemPaddingInPopup)
            return;

        GridContent.Behaviors.Add(
            new FullScreenLayoutPaddingBehavior {Kind = FullScreenPaddingKind.ToolBar});
    }

    protected override bool OnBackButtonPressed()
    {
        ViewModel.MatchSome(vm => { vm.NavigateBackCommand.Execute(null); });

        // Returning true marks the back press as handled, even when no view model is present.
        return true;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(SystemPadding))
        {
            // Runs only when SystemPadding itself changed and the page has system padding.
            if (HasSystemPadding)
            {
                UpdateContainerBottomPadding(Parallax);
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _appThemeSubscription.Disposable = EventsHub.EventsStream<AppTheme>()
            .RunInUIObserveOnUI()
            .Subscribe(_ =>
            {
                this.SetAppThemeColor(BackgroundColorProperty, Theme.LightColors.ToolbarColor, Theme.DarkColors.ToolbarColor);
            });
    }
    
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Disposes the active theme subscription.
        _appThemeSubscription.Disposable = Disposable.Empty;

        GridContent.Behaviors.Clear();

        Parallax.Dispose();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        UpdateSafeAreaInsets();
    }

    private void UpdateSafeAreaInsets()
    {
        if (DeviceInfo.Platform != DevicePlatform.iOS)
            return;

        var safeArea = this.GetSafeAreaInsets();

        GridContent.SomeNotNull().MatchSome(grid =>
        {
            // Negative top and bottom margins extend the grid over the insets; a top inset of 47
            // gives a top margin of -47.
            grid.Margin = new Thickness(
                safeArea.Left,
                -safeArea.Top,
                safeArea.Right,
                -safeArea.Bottom);
        });
    }
}

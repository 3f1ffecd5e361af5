/*
 * Page that shows Kindle shelf information with a theme-dependent background. While the page is
 * visible it listens for app theme events and reapplies the background color. A back press is
 * routed to the view model's close command.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Theme;
using Microsoft.Maui.ApplicationModel;
using Optional;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Ralmetra.Shelf.KindleInformation;

public partial class KindleShelfInformationView
{
    /// <summary>
    /// This is None when BindingContext is null or does not implement the interface, so callers act
    /// only when a usable view model is bound.
    /// </summary>
    private Option<IKindleShelfInformationViewModel> ViewModel => (BindingContext as IKindleShelfInformationViewModel).SomeNotNull();

    /// <summary>
    /// Assigning a new Disposable disposes the previous subscription, so repeated appearances never
    /// stack theme handlers.
    /// </summary>
    private readonly SerialDisposable _appThemeSubscription = new SerialDisposable();

    public KindleShelfInformationView(KindleShelfInformationViewModel kindleShelfInformationViewModel)
    {
        InitializeComponent();

        UpdateBackgroundColor();

        BindingContext = kindleShelfInformationViewModel;
    }

    private void UpdateBackgroundColor()
    {
        this.SetAppThemeColor(BackgroundColorProperty, LightColors.OptionsBackground, DarkColors.OptionsBackground);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == SystemPaddingProperty.PropertyName)
        {
            // Rerun on every SystemPadding change so the grid's bottom padding tracks the current
            // system inset.
            UpdateContainerBottomPadding(ContentGrid);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _appThemeSubscription.Disposable = EventsHub
            .EventsStream<Microsoft.Maui.ApplicationModel.AppTheme>()
            .RunInUIObserveOnUI()
            .Subscribe(_ => UpdateBackgroundColor());
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Assigning Empty disposes the active theme subscription, so a hidden page no longer
        // receives theme events.
        _appThemeSubscription.Disposable = Disposable.Empty;
    }

    protected override bool OnBackButtonPressed()
    {
        ViewModel.MatchSome(vm => vm.CloseCommand.Execute(null));
        // Returning true marks the back press as handled, so default navigation is suppressed even
        // when no view model is bound.
        return true;
    }
}

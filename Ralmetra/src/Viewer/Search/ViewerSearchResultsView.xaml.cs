/*
 * Keeps the search results view's styles in line with the viewer's reading mode. OnAppearing
 * subscribes to changes of the Mode setting on the view model's Settings. Each change copies one
 * theme's style set into the shared SearchResults* resource keys. OnDisappearing drops that
 * subscription before TearDown runs, so OnAppearing must come first and can be called again to
 * resubscribe.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Viewer.Search;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewerSearchResultsView
{
    /// <summary>
    /// Holds the one live settings subscription. Assigning a new disposable disposes the previous
    /// one, so repeated OnAppearing calls do not stack subscriptions.
    /// </summary>
    readonly SerialDisposable _subscription = new();
    
    public ViewerSearchResultsView()
    {
        this.Benchmark(nameof(InitializeComponent), InitializeComponent);
    }

    /// <summary>
    /// This is null when BindingContext does not implement the interface, and OnAppearing then
    /// throws, so the binding context must be set before the view appears.
    /// </summary>
    private IViewerSearchResultsViewModel ViewModel => BindingContext as IViewerSearchResultsViewModel;

    public void OnAppearing()
    {
        this.LogDebug("OnAppearing started");

        // The emitted value is discarded and Mode is read again from Settings, so the handler
        // receives the current mode.
        _subscription.Disposable = ViewModel.Settings.ObserveForChange(x => x.Mode, true).Select(_ => ViewModel.Settings.Mode).Subscribe(OnReaderModeUpdated);

        this.LogDebug("OnAppearing finished");
    }

    /// <summary>
    /// Points the five SearchResults* keys at one theme's styles. For example, Night copies
    /// NightSearchResultsBarStyle into SearchResultsBarStyle. Every source key read for the chosen
    /// theme must exist in Resources.
    /// </summary>
    private void OnReaderModeUpdated(ViewerMode mode)
    {
        switch (mode)
        {
            case ViewerMode.Day:
                Resources["SearchResultsBarStyle"] = Resources["DaySearchResultsBarStyle"];
                Resources["SearchResultsBoxStyle"] = Resources["DaySearchResultsBoxStyle"];
                Resources["SearchResultsLabelStyle"] = Resources["DaySearchResultsLabelStyle"];
                Resources["SearchResultsSecondaryLabelStyle"] = Resources["DaySearchResultsSecondaryLabelStyle"];
                Resources["SearchResultsButtonStyle"] = Resources["DaySearchResultsButtonStyle"];
                break;
            case ViewerMode.Night:
                Resources["SearchResultsBarStyle"] = Resources["NightSearchResultsBarStyle"];
                Resources["SearchResultsBoxStyle"] = Resources["NightSearchResultsBoxStyle"];
                Resources["SearchResultsLabelStyle"] = Resources["NightSearchResultsLabelStyle"];
                Resources["SearchResultsSecondaryLabelStyle"] = Resources["NightSearchResultsSecondaryLabelStyle"];
                Resources["SearchResultsButtonStyle"] = Resources["NightSearchResultsButtonStyle"];
                break;
            case ViewerMode.Sepia:
                Resources["SearchResultsBarStyle"] = Resources["SepiaSearchResultsBarStyle"];
                Resources["SearchResultsBoxStyle"] = Resources["SepiaSearchResultsBoxStyle"];
                Resources["SearchResultsLabelStyle"] = Resources["SepiaSearchResultsLabelStyle"];
                Resources["SearchResultsSecondaryLabelStyle"] = Resources["SepiaSearchResultsSecondaryLabelStyle"];
                Resources["SearchResultsButtonStyle"] = Resources["SepiaSearchResultsButtonStyle"];
                break;
            // Any mode not listed above falls back to the Day styles.
            default:
                Resources["SearchResultsBarStyle"] = Resources["DaySearchResultsBarStyle"];
                Resources["SearchResultsBoxStyle"] = Resources["DaySearchResultsBoxStyle"];
                Resources["SearchResultsLabelStyle"] = Resources["DaySearchResultsLabelStyle"];
                Resources["SearchResultsSecondaryLabelStyle"] = Resources["DaySearchResultsSecondaryLabelStyle"];
                Resources["SearchResultsButtonStyle"] = Resources["DaySearchResultsButtonStyle"];
                break;
        }
    }

    public void OnDisappearing()
    {
        this.LogDebug("OnDisappearing started");
        // Replacing the subscription with Empty disposes it, so later mode changes no longer
        // restyle this view.
        _subscription.Disposable = Disposable.Empty;
        this.TearDown();
        this.LogDebug("OnDisappearing finished");
    }
}

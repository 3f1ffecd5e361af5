/*
 * Code-behind for a selection popup that shows either a tools row or a quote-colors row, sets its
 * own width and reports each new size to the view model. OnAppearing subscribes to the settings'
 * reader mode, which swaps the Day, Night or Sepia styles, and to the view model's popup mode,
 * which switches layouts. OnDisappearing clears those subscriptions, so the two calls must come in
 * pairs.
 */
namespace Ralmetra.Viewer;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Constants;
using Controls;
using Controls.Effects;
using Core.Utils.Client.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Mobile.Common.Data;
using Optional;
using Optional.Linq;

public partial class ViewerSelectionMenuView
{
  private const uint PopupFadeLength = 100;
  private const double PopupHeight = 50;
  private const double FullOpacity = 1;
  private const double NoOpacity = 0;
  private const int ToolsWidthNoUpdate = 182;
  private const int ToolsWidthWithUpdate = 236;

  /// <summary>
  /// Holds the OnAppearing subscriptions; Clear disposes them but leaves the container usable, so a
  /// later OnAppearing can add to it again.
  /// </summary>
  private readonly CompositeDisposable _subscriptions = new();

  public ViewerSelectionMenuView()
  {
    this.Benchmark(nameof(InitializeComponent), InitializeComponent);
  }

  /// <summary>
  /// Runs before the value changes, so IsVisible still holds its old value here.
  /// </summary>
  protected override void OnPropertyChanging(string? propertyName = null)
  {
    propertyName.SomeNotNull()
                .Where(name => name == nameof(IsVisible))
                .MatchSome(_ => OnVisibilityChanging());
  }

  private void OnVisibilityChanging()
  {
    // Only in Tools mode and while still hidden, meaning the popup is about to appear, so the
    // width is fixed before it is shown.
    ViewModel.Where(vm => vm.Mode == SelectionPopupMode.Tools && IsVisible == false)
             .MatchSome(
               vm =>
               {
                 // For example, CanUpdateQuote true gives 236, false gives 182.
                 int width = vm.CanUpdateQuote ? ToolsWidthWithUpdate : ToolsWidthNoUpdate;
                 WidthRequest = width;
                 vm.UpdatePopupSize(width, PopupHeight);
               });
  }

  private Option<IViewerSelectionMenuViewModel> ViewModel => (BindingContext as IViewerSelectionMenuViewModel).SomeNotNull();

  public void OnAppearing()
  {
    this.LogDebug("OnAppearing started");
    ViewModel.MatchSome(
      vm =>
      {
        // The current Mode is re-read from Settings rather than taken from the change
        // notification.
        vm.Settings.ObserveForChange(x => x.Mode, true)
          .Select(_ => vm.Settings.Mode)
          .Subscribe(OnReaderModeUpdated)
          .DisposeWith(_subscriptions);

        vm.ObserveForChange(x => x.Mode, true)
          .Select(_ => vm.Mode)
          .RunInUIObserveOnUI()
          .Subscribe(async mode => await UpdatePopupMode(mode))
          .DisposeWith(_subscriptions);
      });

    this.LogDebug("OnAppearing finished");
  }

  public void OnDisappearing()
  {
    this.LogDebug("OnDisappearing started");
    _subscriptions.Clear();
    this.LogDebug("OnDisappearing finished");
  }

  private void OnReaderModeUpdated(ViewerMode mode)
  {
    // Re-points the shared style keys to the theme's styles; any mode other than Night or Sepia
    // gets the Day styles.
    switch (mode)
    {
      case ViewerMode.Night:
        Resources["SelectionMenuStyle"]            = Resources["NightSelectionMenuStyle"];
        Resources["SelectionMenuImageButtonStyle"] = Resources["NightSelectionMenuImageButtonStyle"];
        break;
      case ViewerMode.Sepia:
        Resources["SelectionMenuStyle"]            = Resources["SepiaSelectionMenuStyle"];
        Resources["SelectionMenuImageButtonStyle"] = Resources["SepiaSelectionMenuImageButtonStyle"];
        break;
      case ViewerMode.Day:
      default:
        Resources["SelectionMenuStyle"]            = Resources["DaySelectionMenuStyle"];
        Resources["SelectionMenuImageButtonStyle"] = Resources["DaySelectionMenuImageButtonStyle"];
        break;
    }
  }

  private async Task UpdatePopupMode(SelectionPopupMode mode)
  {
    switch (mode)
    {
      case SelectionPopupMode.Tools:
        ShowTools();
        break;
      case SelectionPopupMode.Colors:
        await ShowQuoteColors();
        break;
      default:
        // An unlisted mode throws inside the async subscription callback.
        throw new ArgumentOutOfRangeException(nameof(mode));
    }
  }

  private async Task ShowQuoteColors()
  {
    // Fades out over 100 ms, swaps layouts while invisible, then fades back in; the colors row
    // always uses width 290.
    await this.FadeTo(NoOpacity, PopupFadeLength);
    ToolsLayout.IsVisible = false;
    WidthRequest          = 290;
    ViewModel.MatchSome(vm => vm.UpdatePopupSize(290, PopupHeight));
    ColorsLayout.IsVisible = true;
    await this.FadeTo(FullOpacity, PopupFadeLength);
  }

  /// <summary>
  /// Without a view model this falls back to width 182 and reports no size.
  /// </summary>
  private void ShowTools()
  {
    // Uses the wider width when the update button is visible.
    int width = ViewModel.Map(vm => vm.CanUpdateQuote).ValueOr(false) ? ToolsWidthWithUpdate : ToolsWidthNoUpdate;
    WidthRequest = width;
    ViewModel.MatchSome(vm => vm.UpdatePopupSize(width, PopupHeight));
    ColorsLayout.IsVisible = false;
    ToolsLayout.IsVisible  = true;
  }
}

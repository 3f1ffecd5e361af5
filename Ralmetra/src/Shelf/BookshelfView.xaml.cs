using System.Reactive.Disposables;
using Microsoft.Maui.Controls.Xaml;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Shelf.Filters;
using System;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Sync.Download;
using Microsoft.Maui.Controls;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Utils;
using Mopups.Pages;
using Mopups.Services;

namespace Ralmetra.Shelf;

/// <summary>
/// The bookshelf (its binding context an IBookshelfViewModel): the shelf-type switch and its
/// toolbar, the filter chips, the titles as tiles or as a list (as the account's shelf view type
/// says), the empty-shelf text, and the shelf in Kindle mode.
/// </summary>
/// <remarks>
/// This class encapsulates the functionality required for a user interface
/// responsible for presenting and interacting with a collection of book items.
/// </remarks>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
{
    /// <summary>
    /// Tiles side by side in a row of the shelf.
    /// </summary>
    private const int TileColumns = 3;

    private readonly SerialDisposable _viewTypeSubscription = new SerialDisposable();

    public BookshelfView()
    {
        InitializeComponent();
    }

    public Option<IViewWrapper> FiltersButtonView =>
        FiltersButton.IsVisible ? Option.Some<IViewWrapper>(new ViewWrapper(FiltersButton)) : Option.None<IViewWrapper>();

    private IBookshelfViewModel ViewModel => BindingContext as IBookshelfViewModel;

    private void SlidingSwitch_OnTapped(object sender, ISelectableItem item) => ViewModel?.SwitchShelfViewTypeCommand.Execute(item);

    /// <summary>
    /// A shelf type dropped on the switch (carried under the switch's DataType) is chosen as if tapped.
    /// </summary>
    private void OnSlidingSwitchDrop(object sender, DropEventArgs e) =>
        ShelfTypesSwitch.ItemFor(e.Data).MatchSome(item => SlidingSwitch_OnTapped(sender, item));

    /// <summary>
    /// A chip's filter changes the titles shown: the list starts again from its first title.
    /// </summary>
    private void FilterChips_OnTapped(object sender, IFilterChipModel chip)
    {
        if (ViewModel?.Publications.Count > 0)
        {
            ResultsView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
        }
    }

    /// <summary>
    /// In Kindle mode the pull refreshes the Kindle shelf as well (the bound command refreshes the
    /// bookshelf).
    /// </summary>
    private void AdvancedRefreshView_OnRefreshing(object sender, EventArgs e)
    {
        var kindle = ViewModel?.KindleBookshelfViewModel;
        if (kindle?.KindleModeEnabled == true && kindle.RefreshShelfCommand.CanExecute(null))
        {
            kindle.RefreshShelfCommand.Execute(null);
        }
    }

    /// <summary>
    /// The list lays its titles out as tiles or as rows, following the account's shelf view type.
    /// </summary>
    private void ResultsView_OnLoaded(object sender, EventArgs e)
    {
        var settings = ViewModel?.AccountSettings;
        if (settings == null)
        {
            return;
        }

        _viewTypeSubscription.Disposable = settings.ObserveForChange(x => x.ShelfViewType)
            .Subscribe(_ => ResultsView.ItemsLayout = settings.ShelfViewType == ShelfViewType.List
                ? LinearItemsLayout.Vertical
                : new GridItemsLayout(TileColumns, ItemsLayoutOrientation.Vertical));
    }

    public void Dispose() => _viewTypeSubscription.Dispose();

    private sealed partial class ViewState
    {
        /// <summary>
        /// The constructor does no work of its own, so any field initializers are the only setup a
        /// new instance receives.
        /// </summary>
        public ViewState()
        {
        }
    }
}

using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Epub;
using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Theme;
using Ralmetra.Viewer.Menu;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Viewer.Search;

/// <summary>
/// The places the reader's search found, under its top menu, bound to an IViewerMenuViewModel: a
/// row's tap goes to that place; when nothing is found, the menu's text says so. Its separators'
/// and texts' styles follow the reader's mode, published for the platform's list that draws the
/// rows.
/// </summary>
public class ViewerSearchView : ContentView
{
    private readonly SerialDisposable _modeSubscription = new SerialDisposable();

    /// <summary>
    /// The styles a search list took last (none before the first is bound): the platform's list
    /// starts from them, and follows each SearchViewerThemeUpdated after.
    /// </summary>
    public static Option<ViewerViewEvents.SearchViewerThemeUpdated> LastSearchViewThemeEvent { get; private set; }

    public ViewerSearchView()
    {
        var results = new ViewerListView { HasUnevenRows = true };
        results.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding(nameof(IViewerMenuViewModel.Results)));
        results.SetBinding(ViewerListView.TapItemCommandProperty, new Binding(nameof(IViewerMenuViewModel.RequestJumpToSearchResultCommand)));
        results.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerMenuViewModel.IsSearchActive)));
        var noResults = new Label();
        noResults.SetBinding(Label.TextProperty, new Binding(nameof(IViewerMenuViewModel.NoSearchResultText)));
        noResults.SetBinding(IsVisibleProperty, new Binding(nameof(IViewerMenuViewModel.HasNoSearchResults)));
        Content = new VerticalStackLayout { noResults, results };
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _modeSubscription.Disposable = BindingContext is IViewerMenuViewModel { Settings: { } settings }
            ? settings.ObserveForChange(x => x.Mode, true).Select(_ => settings.Mode).Subscribe(OnReaderModeUpdated)
            : Disposable.Empty;
    }

    private static void OnReaderModeUpdated(ViewerMode mode)
    {
        var (boxColor, textColor) = mode switch
        {
            ViewerMode.Night => (DarkColors.ViewerMenuBoxColor, DarkColors.PrimaryLabelTextColor),
            ViewerMode.Sepia => (Constants.Colors.DarkGrey, Constants.Colors.SepiaDark75),
            _ => (LightColors.ViewerMenuBoxColor, LightColors.PrimaryLabelTextColor),
        };
        var theme = new ViewerViewEvents.SearchViewerThemeUpdated(
            Style<BoxView>(VisualElement.BackgroundColorProperty, boxColor),
            Style<Label>(Label.TextColorProperty, textColor));
        LastSearchViewThemeEvent = theme.Some();
        ViewerViewEvents.SearchViewerThemeUpdated.Publish(theme);
    }

    private static Style Style<T>(BindableProperty property, Color value) =>
        new Style(typeof(T)) { Setters = { new Setter { Property = property, Value = value } } };
}

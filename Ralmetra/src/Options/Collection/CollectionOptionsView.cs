using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Animations;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf.Publication;
using Colors = Ralmetra.Constants.Colors;
using Label = Microsoft.Maui.Controls.Label;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Ralmetra.Options.Collection;

/// <summary>
/// A collection's options sheet, bound to an ICollectionOptionsViewModel: the collection's name and
/// its options (pick titles, change the name, remove), the name entry while the name is being
/// changed, or the choice of the collection's titles once the options asked for it. A background
/// tap or the close button asks the view model to close the sheet.
/// </summary>
public class CollectionOptionsView : RalmetraPopupPage
{
    private readonly ContentView _sheet = new ContentView { VerticalOptions = LayoutOptions.End };
    private INotifyPropertyChanged _viewModel;
    private INotifyPropertyChanged _mainOptions;

    public CollectionOptionsView()
    {
        BackgroundColor = Colors.Black50Transparent;
        Animation = new RalmetraPopupFadeAnimation { TargetBackgroundColor = Colors.Black50Transparent };
        CloseWhenBackgroundIsClicked = false;
        SetBinding(BackgroundClickedCommandProperty, new Binding(nameof(ICollectionOptionsViewModel.CloseViewCommand)));
        Content = _sheet;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Publication.PublicationOptionsView.Listen(ref _viewModel, BindingContext as INotifyPropertyChanged, OnShownChanged);
        ShowSheet();
    }

    /// <summary>
    /// The sheet has appeared: the view model may animate from now on.
    /// </summary>
    protected override void OnAppearingAnimationEnd()
    {
        base.OnAppearingAnimationEnd();
        (BindingContext as ICollectionOptionsViewModel)?.AppearAnimationEndCommand.Execute(null);
    }

    private void OnShownChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ICollectionOptionsViewModel.MainOptions) or nameof(ICollectionOptionsViewModel.ViewType)
            or nameof(ICollectionOptionsViewModel.PublicationChoose) or nameof(MainCollectionOptionsViewModel.IsChangingName))
        {
            ShowSheet();
        }
    }

    private void ShowSheet()
    {
        var viewModel = BindingContext as ICollectionOptionsViewModel;
        Publication.PublicationOptionsView.Listen(ref _mainOptions, viewModel?.MainOptions as INotifyPropertyChanged, OnShownChanged);
        if (viewModel?.ViewType == ShelfOptionsViewType.PublicationSelection && viewModel.PublicationChoose != null)
        {
            _sheet.Content = PublicationsSheet(viewModel.PublicationChoose);
        }
        else if (viewModel?.MainOptions is MainCollectionOptionsViewModel options)
        {
            _sheet.Content = options.IsChangingName ? NameSheet(options.NameModel) : OptionsSheet(options);
        }
        else
        {
            _sheet.Content = null;
        }
    }

    private View OptionsSheet(MainCollectionOptionsViewModel options)
    {
        var rows = Rows(options);
        rows.Add(new Label { Text = options.Name });
        foreach (var option in options.Options)
        {
            rows.Add(new Button { Text = option.Title, Command = option.Command });
        }

        rows.Add(CloseButton());
        return rows;
    }

    private View NameSheet(ICollectionNameEditModel name)
    {
        var rows = Rows(name);
        var entry = new Entry { Placeholder = name.Placeholder };
        entry.SetBinding(Entry.TextProperty, new Binding(nameof(ICollectionNameEditModel.CollectionName), BindingMode.TwoWay));
        entry.SetBinding(IsEnabledProperty, new Binding(nameof(ICollectionNameEditModel.IsValidating), converter: new Controls.Converters.InvertedBooleanValueConverter()));
        rows.Add(entry);
        var error = new Label { TextColor = Microsoft.Maui.Graphics.Colors.Red };
        error.SetBinding(Label.TextProperty, new Binding(nameof(ICollectionNameEditModel.CollectionNameErrorText)));
        error.SetBinding(IsVisibleProperty, new Binding(nameof(ICollectionNameEditModel.HasCollectionNameError)));
        rows.Add(error);
        var ok = new Button { Text = StringResources.Ok };
        ok.SetBinding(Button.CommandProperty, new Binding(nameof(ICollectionNameEditModel.ValidateInputCommand)));
        rows.Add(ok);
        rows.Add(CloseButton());
        return rows;
    }

    private static View PublicationsSheet(IPublicationChooseViewModel publications)
    {
        var rows = Rows(publications);
        var list = new VerticalStackLayout();
        BindableLayout.SetItemTemplate(list, new DataTemplate(() =>
        {
            var chosen = new Switch { InputTransparent = true };
            chosen.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IPublicationModel.IsSelected)));
            var title = new Button { Command = publications.PublicationTappedCommand };
            title.SetBinding(Button.TextProperty, new Binding(nameof(IPublicationModel.Title)));
            title.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return new HorizontalStackLayout { chosen, title };
        }));
        BindableLayout.SetItemsSource(list, publications.Publications);
        rows.Add(list);
        var close = new Button { Text = StringResources.close };
        close.SetBinding(Button.CommandProperty, new Binding(nameof(IPublicationChooseViewModel.OnCloseCommand)));
        rows.Add(close);
        return rows;
    }

    private static VerticalStackLayout Rows(object context) =>
        new VerticalStackLayout { Padding = new Thickness(16), BackgroundColor = Microsoft.Maui.Graphics.Colors.White, BindingContext = context };

    /// <summary>
    /// Closes the sheet through the view model, with the page's binding context as its source.
    /// </summary>
    private Button CloseButton()
    {
        var close = new Button { Text = StringResources.close };
        close.SetBinding(Button.CommandProperty, new Binding(nameof(ICollectionOptionsViewModel.CloseViewCommand), source: BindingContext));
        return close;
    }
}

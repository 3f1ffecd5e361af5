using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Animations;
using Ralmetra.Mobile.Localization;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;
using Optional;
using Colors = Ralmetra.Constants.Colors;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Options.Publication;

/// <summary>
/// A title's options sheet, bound to an IPublicationOptionsViewModel: the sub-menu now shown (an
/// option list, the rating, the review or the sharing options), or the choice of collections.
/// A background tap asks the view model to close the sheet; AppearAnimationEndCommand is run by
/// the dialog service once the sheet has appeared. Once the sheet has appeared, its onboarding
/// may point at a row of the option list.
/// </summary>
public class PublicationOptionsView : RalmetraPopupPage, IPublicationOptionsOnBoardingTarget, IDisposable
{
    private static readonly TimeSpan OnBoardingDelay = TimeSpan.FromSeconds(1);

    public static readonly BindableProperty AppearAnimationEndCommandProperty =
        BindableProperty.Create(nameof(AppearAnimationEndCommand), typeof(ICommand), typeof(PublicationOptionsView));

    public static readonly BindableProperty AppearAnimationEndCommandParameterProperty =
        BindableProperty.Create(nameof(AppearAnimationEndCommandParameter), typeof(object), typeof(PublicationOptionsView));

    private readonly ContentView _sheet = new ContentView();
    private INotifyPropertyChanged _viewModel;
    private INotifyPropertyChanged _mainOptions;
    private INotifyPropertyChanged _subMenu;
    private readonly Dictionary<MenuOptionKind, View> _optionRows = new Dictionary<MenuOptionKind, View>();

    public PublicationOptionsView()
    {
        BackgroundColor = Colors.Black50Transparent;
        CloseWhenBackgroundIsClicked = false;
        Animation = new RalmetraPopupFadeAnimation { TargetBackgroundColor = Colors.Black50Transparent };
        SetBinding(AppearAnimationEndCommandProperty, new Binding(nameof(IPublicationOptionsViewModel.AppearAnimationEndCommand)));
        SetBinding(BackgroundClickedCommandProperty, new Binding(nameof(IPublicationOptionsViewModel.CloseViewCommand)));
        _sheet.VerticalOptions = LayoutOptions.End;
        Content = _sheet;
    }

    public ICommand AppearAnimationEndCommand
    {
        get => (ICommand)GetValue(AppearAnimationEndCommandProperty);
        set => SetValue(AppearAnimationEndCommandProperty, value);
    }

    public object AppearAnimationEndCommandParameter
    {
        get => GetValue(AppearAnimationEndCommandParameterProperty);
        set => SetValue(AppearAnimationEndCommandParameterProperty, value);
    }

    /// <summary>
    /// The onboarding of this sheet, from its first appearance on.
    /// </summary>
    public Option<IPublicationOptionsOnBoardingService> OnBoardingService { get; private set; }

    public Option<IViewWrapper> ShareView => Row(MenuOptionKind.Share);

    public Option<IViewWrapper> RateView => Row(MenuOptionKind.Rate).Else(() => Row(MenuOptionKind.EditRate));

    public Option<IViewWrapper> OpenInCatalogueView => Row(MenuOptionKind.OpenInCatalogue);

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        Listen(ref _viewModel, BindingContext as INotifyPropertyChanged, OnShownChanged);
        ShowSheet();
    }

    protected override void OnAppearingAnimationEnd()
    {
        base.OnAppearingAnimationEnd();
        if (!OnBoardingService.HasValue)
        {
            OnBoardingService = Option.Some<IPublicationOptionsOnBoardingService>(
                new PublicationOptionsOnBoardingService(Mobile.IoC.IoCContainer.Instance, this, OnBoardingDelay));
        }
    }

    /// <summary>
    /// A back press first hides a hint that is showing.
    /// </summary>
    protected override bool OnBackButtonPressed() =>
        OnBoardingService.Exists(service => !service.TryDisableHandlingEvent()) || base.OnBackButtonPressed();

    public void Dispose()
    {
        BindingContext = null;
        OnBoardingService.MatchSome(service => service.Dispose());
    }

    private Option<IViewWrapper> Row(MenuOptionKind kind) =>
        _optionRows.TryGetValue(kind, out var row) ? Option.Some<IViewWrapper>(new ViewWrapper(row)) : Option.None<IViewWrapper>();

    /// <summary>
    /// Moves the handler from the model listened to so far to the next one.
    /// </summary>
    internal static void Listen(ref INotifyPropertyChanged current, INotifyPropertyChanged next, PropertyChangedEventHandler handler)
    {
        if (current != null)
        {
            current.PropertyChanged -= handler;
        }

        current = next;
        if (current != null)
        {
            current.PropertyChanged += handler;
        }
    }

    private void OnShownChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(IPublicationOptionsViewModel.MainOptions) or nameof(IPublicationOptionsViewModel.ViewType)
            or nameof(IPublicationOptionsViewModel.CollectionChoose) or nameof(IMainPublicationOptionsViewModel.CurrentSubMenuIndex)
            or nameof(IOptionListViewModel.Options))
        {
            ShowSheet();
        }
    }

    private void ShowSheet()
    {
        var viewModel = BindingContext as IPublicationOptionsViewModel;
        Listen(ref _mainOptions, viewModel?.MainOptions, OnShownChanged);
        _optionRows.Clear();
        var showsCollections = viewModel?.ViewType == PublicationOptionsViewType.ShelvesSelection && viewModel.CollectionChoose != null;
        // The sub-menu shown is followed: its options change with the title (e.g. once it is marked as read).
        var subMenu = showsCollections ? null : viewModel?.MainOptions?.SubMenus?.ElementAt(viewModel.MainOptions.CurrentSubMenuIndex);
        Listen(ref _subMenu, subMenu as INotifyPropertyChanged, OnShownChanged);
        if (showsCollections)
        {
            _sheet.Content = CollectionsSheet(viewModel.CollectionChoose);
        }
        else if (subMenu != null)
        {
            _sheet.Content = SubMenuSheet(subMenu);
        }
        else
        {
            _sheet.Content = null;
        }
    }

    private View SubMenuSheet(IPublicationSubMenuViewModel subMenu)
    {
        var rows = new VerticalStackLayout { Padding = new Thickness(16), BackgroundColor = Microsoft.Maui.Graphics.Colors.White, BindingContext = subMenu };
        switch (subMenu)
        {
            case IOptionListViewModel list:
                rows.Add(BoundLabel(nameof(IOptionListViewModel.Title)));
                rows.Add(BoundLabel(nameof(IOptionListViewModel.Author)));
                foreach (var row in AddOptions(rows, list.Options, list.OptionSelectedCommand))
                {
                    _optionRows[((IMenuOption)row.CommandParameter).Kind] = row;
                }

                break;
            case IRatingViewModel:
                rows.Add(BoundLabel(nameof(IRatingViewModel.RatingText)));
                var stars = new Stepper { Minimum = 0, Maximum = 5, Increment = 1 };
                stars.SetBinding(Stepper.ValueProperty, new Binding(nameof(IRatingViewModel.Rating), BindingMode.TwoWay));
                rows.Add(stars);
                rows.Add(CommandButton(StringResources.Ok, nameof(IRatingViewModel.SaveCommand)));
                break;
            case IReviewViewModel:
                var review = new Editor();
                review.SetBinding(Editor.TextProperty, new Binding(nameof(IReviewViewModel.ReviewText), BindingMode.TwoWay));
                review.SetBinding(IsEnabledProperty, new Binding($"{nameof(IReviewViewModel.ViewState)}.{nameof(ReviewViewState.CanEdit)}"));
                rows.Add(review);
                rows.Add(CommandButton(StringResources.Ok, nameof(IReviewViewModel.ActionCommand)));
                rows.Add(CommandButton(StringResources.close, nameof(IReviewViewModel.SkipCommand)));
                break;
            case ISharingViewModel sharing:
                AddOptions(rows, sharing.Options, sharing.OptionSelectedCommand);
                rows.Add(CommandButton(StringResources.close, nameof(ISharingViewModel.CloseCommand)));
                break;
        }

        return rows;
    }

    private static View CollectionsSheet(ICollectionChooseViewModel collections)
    {
        var rows = new VerticalStackLayout { Padding = new Thickness(16), BackgroundColor = Microsoft.Maui.Graphics.Colors.White, BindingContext = collections };
        var list = new VerticalStackLayout();
        BindableLayout.SetItemTemplate(list, new DataTemplate(() =>
        {
            var row = new Button { Command = collections.CollectionTappedCommand };
            row.SetBinding(Button.TextProperty, new Binding("Shelf.Name"));
            row.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The collections holding the title are marked.
            var chosen = new Label { Text = "\u2713", VerticalOptions = LayoutOptions.Center };
            chosen.SetBinding(IsVisibleProperty, new Binding(nameof(Shelf.Collection.ICollectionModel.IsSelected)));
            return new HorizontalStackLayout { Spacing = 8, Children = { chosen, row } };
        }));
        BindableLayout.SetItemsSource(list, collections.Collections);
        rows.Add(list);
        // The new collection's name, with the reason it is refused.
        var name = new MaterialEntry { BindingContext = collections.NewCollectionModel, Placeholder = collections.NewCollectionModel.Placeholder };
        name.SetBinding(Entry.TextProperty, new Binding(nameof(Dialogs.ICollectionNameEditModel.CollectionName), BindingMode.TwoWay));
        name.SetBinding(MaterialEntry.ErrorTextProperty, new Binding(nameof(Dialogs.ICollectionNameEditModel.CollectionNameErrorText)));
        name.SetBinding(MaterialEntry.ShowErrorProperty, new Binding(nameof(Dialogs.ICollectionNameEditModel.HasCollectionNameError)));
        rows.Add(name);
        rows.Add(CommandButton(StringResources.AddNewCollection, nameof(ICollectionChooseViewModel.AddCollectionCommand)));
        rows.Add(CommandButton(StringResources.close, nameof(ICollectionChooseViewModel.OnCloseCommand)));
        return rows;
    }

    private static List<Button> AddOptions(Layout rows, IEnumerable<IMenuOptionViewModel> options, ICommand selected)
    {
        var buttons = options.Select(option => new Button { Text = option.Title, Command = selected, CommandParameter = option }).ToList();
        foreach (var button in buttons)
        {
            rows.Add(button);
        }

        return buttons;
    }

    private static Label BoundLabel(string property)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(property));
        return label;
    }

    private static Button CommandButton(string text, string command)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, new Binding(command));
        return button;
    }
}

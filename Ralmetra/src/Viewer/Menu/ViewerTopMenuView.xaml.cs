/*
 * Builds the viewer's top menu bar in code: a resource dictionary of converters plus Day, Night
 * and Sepia style variants, then a two-row grid holding the button bar and a separator. Many
 * controls bind to the BindingContext's IsSearchActive, which disables and fades the navigation
 * buttons, shows the search entry, swaps the back icon and switches the bar between its 56 and 76
 * heights. Button sizes bind to this view's ButtonWidth instead.
 */
using System;
using Ralmetra.Controls.Behavior;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.Theme;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ImageButton = Ralmetra.Controls.ImageButton;
using MaterialEntry = Ralmetra.Controls.MaterialEntry;

namespace Ralmetra.Viewer.Menu;

public partial class ViewerTopMenuView : ContentView
{
      /// <summary>
      /// Fields are assigned in InitializeComponent and registered in the name scope under their
      /// own names.
      /// </summary>
      private ViewerTopMenuView Root;
      /// <summary>
      /// Row 0 (auto height) holds the menu bar, row 1 (height 1) the separator.
      /// </summary>
      private Grid MainGrid;
      /// <summary>
      /// Seven columns: 0 back, 1 table of contents, 2 star filler, 3 audio, 4 settings, 5 search,
      /// 6 bookmark.
      /// </summary>
      private Grid TopMenuGrid;
      private ImageButton BackButton;
      private ImageButton SwitchToAudioButton;
      private ImageButton SettingsButton;
      private ImageButton SearchButton;
      /// <summary>
      /// Sits inside a grid spanning columns 2 to 6, shown only while IsSearchActive.
      /// </summary>
      private MaterialEntry ViewerSearchBar;

      /// <summary>
      /// Resources are assigned before any control sets a dynamic style key, and each named control
      /// is also given its name as StyleId when that is null.
      /// </summary>
      private void InitializeComponent()
      {
            var invertedBooleanConverter = new InvertedBooleanValueConverter();
            var audioIconToBoolConverter = new OptionToBoolConverter<string>();
            var audioIconToSourceConverter = new OptionToAnyValueConverter<string> { DefaultValue = "" };
            var searchButtonPositionConverter = new MultiplyNumberConverter { Factor = 1d, Constant = 54d };
            var notEmptyStringConverter = new NotEmptyStringToBoolConverter { PositiveValue = false, NegativeValue = true };
            var bookmarkImageConverter = new BoolToStringConverter { PositiveValue = "ic_icon_filled_bookmark", NegativeValue = "ic_icon_bookmark" };
            var backImageSourceConverter = new BoolToStringConverter { PositiveValue = "icon_darkgrey_arrowleft", NegativeValue = "ic_icon_darkgrey_close" };

            var resources = new ResourceDictionary
            {
                  { "InvertedBooleanValueConverter", invertedBooleanConverter },
                  { "AudioIconToBoolConverter", audioIconToBoolConverter },
                  { "AudioIconToSourceConverter", audioIconToSourceConverter },
                  { "SearchButtonPositionConverter", searchButtonPositionConverter },
                  { "NotEmptyStringConverter", notEmptyStringConverter },
                  { "BoolToBookmarkImageResourceConverter", bookmarkImageConverter },
                  { "BackImageSourceConverter", backImageSourceConverter },
                  { "MenuBarStyle", new Style(typeof(Grid)) },
                  { "MenuImageButtonStyle", new Style(typeof(ImageButton)) },
                  { "MenuBoxStyle", new Style(typeof(BoxView)) },
                  { "MenuEntryStyle", new Style(typeof(MaterialEntry)) },
                  { "DayMenuBarStyle", CreateStyle(typeof(Grid), (VisualElement.BackgroundColorProperty, LightColors.ViewerBackground)) },
                  { "DayMenuImageButtonStyle", CreateStyle(typeof(ImageButton), (ImageButton.TintColorProperty, LightColors.ViewerAssetColor)) },
                  { "DayMenuBoxStyle", CreateStyle(typeof(BoxView), (BoxView.ColorProperty, LightColors.ViewerMenuBoxColor)) },
                  {
                        "DayMenuEntryStyle", CreateStyle(typeof(MaterialEntry),
                              (MaterialEntry.ActivePlaceholderColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (Entry.TextColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (Entry.PlaceholderColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (MaterialEntry.IndicatorColorProperty, Ralmetra.Constants.Colors.RalmetraGreen),
                              (MaterialEntry.TextHighlightColorProperty, Ralmetra.Constants.Colors.RalmetraVeryLightGray),
                              (MaterialEntry.ActiveUnderlineColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (MaterialEntry.DefaultUnderlineColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray))
                  },
                  { "NightMenuBarStyle", CreateStyle(typeof(Grid), (VisualElement.BackgroundColorProperty, DarkColors.ViewerBackground)) },
                  { "NightMenuImageButtonStyle", CreateStyle(typeof(ImageButton), (ImageButton.TintColorProperty, DarkColors.ViewerAssetColor)) },
                  { "NightMenuBoxStyle", CreateStyle(typeof(BoxView), (BoxView.ColorProperty, DarkColors.ViewerMenuBoxColor)) },
                  {
                        "NightMenuEntryStyle", CreateStyle(typeof(MaterialEntry),
                              (MaterialEntry.ActivePlaceholderColorProperty, Microsoft.Maui.Graphics.Colors.White),
                              (Entry.TextColorProperty, Microsoft.Maui.Graphics.Colors.White),
                              (Entry.PlaceholderColorProperty, Microsoft.Maui.Graphics.Colors.White),
                              (MaterialEntry.IndicatorColorProperty, Ralmetra.Constants.Colors.RalmetraGreen),
                              (MaterialEntry.TextHighlightColorProperty, Ralmetra.Constants.Colors.RalmetraLightGray),
                              (MaterialEntry.ActiveUnderlineColorProperty, Microsoft.Maui.Graphics.Colors.White),
                              (MaterialEntry.DefaultUnderlineColorProperty, Microsoft.Maui.Graphics.Colors.White))
                  },
                  { "SepiaMenuBarStyle", CreateStyle(typeof(Grid), (VisualElement.BackgroundColorProperty, Ralmetra.Constants.Colors.SepiaLight)) },
                  { "SepiaMenuImageButtonStyle", CreateStyle(typeof(ImageButton), (ImageButton.TintColorProperty, Ralmetra.Constants.Colors.SepiaDark)) },
                  { "SepiaMenuBoxStyle", CreateStyle(typeof(BoxView), (BoxView.ColorProperty, Ralmetra.Constants.Colors.DarkGrey)) },
                  {
                        "SepiaMenuEntryStyle", CreateStyle(typeof(MaterialEntry),
                              (MaterialEntry.ActivePlaceholderColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (Entry.TextColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (Entry.PlaceholderColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (MaterialEntry.IndicatorColorProperty, Ralmetra.Constants.Colors.RalmetraGreen),
                              (MaterialEntry.TextHighlightColorProperty, Ralmetra.Constants.Colors.RalmetraVeryLightGray),
                              (MaterialEntry.ActiveUnderlineColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray),
                              (MaterialEntry.DefaultUnderlineColorProperty, Ralmetra.Constants.Colors.RalmetraDarkGray))
                  },
            };

            Root = this;
            MainGrid = new Grid();
            TopMenuGrid = new Grid();
            BackButton = new ImageButton();
            SwitchToAudioButton = new ImageButton();
            SettingsButton = new ImageButton();
            SearchButton = new ImageButton();
            ViewerSearchBar = new MaterialEntry();

            var nameScope = Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new Microsoft.Maui.Controls.Internals.NameScope();
            Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);

            void RegisterName(string name, Element element)
            {
                  nameScope.RegisterName(name, element);
                  if (element.StyleId == null)
                        element.StyleId = name;
            }

            RegisterName("Root", Root);
            RegisterName("MainGrid", MainGrid);
            RegisterName("TopMenuGrid", TopMenuGrid);
            RegisterName("BackButton", BackButton);
            RegisterName("SwitchToAudioButton", SwitchToAudioButton);
            RegisterName("SettingsButton", SettingsButton);
            RegisterName("SearchButton", SearchButton);
            RegisterName("ViewerSearchBar", ViewerSearchBar);

            Resources = resources;
            SetValue(Automation.UiIdProperty, UiId.ViewerTopMenuView);

            MainGrid.RowSpacing = 0;
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            var paddingBehavior = new FullScreenLayoutPaddingBehavior();
            paddingBehavior.SetValue(FullScreenPaddingBehavior<Layout>.KindProperty, FullScreenPaddingKind.ViewerToolBar);
            MainGrid.Behaviors.Add(paddingBehavior);

            var menuBarGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(menuBarGrid, 0);
            menuBarGrid.SetDynamicResource(VisualElement.StyleProperty, "MenuBarStyle");
            menuBarGrid.HorizontalOptions = LayoutOptions.Fill;
            menuBarGrid.VerticalOptions = LayoutOptions.Fill;
            menuBarGrid.SetValue(TranslateHeightBehavior.ActiveHeightProperty, 76d);
            menuBarGrid.SetValue(TranslateHeightBehavior.InActiveHeightProperty, 56d);
            menuBarGrid.SetBinding(TranslateHeightBehavior.IsActiveProperty, new Binding("IsSearchActive"));
            menuBarGrid.Margin = new Thickness(0);

            TopMenuGrid.ColumnSpacing = 6;
            TopMenuGrid.VerticalOptions = LayoutOptions.Center;
            TopMenuGrid.HorizontalOptions = LayoutOptions.Fill;
            TopMenuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TopMenuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            BackButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(BackButton, 0);
            BackButton.Margin = new Thickness(6, 0, 0, 0);
            BackButton.VerticalOptions = LayoutOptions.Center;
            BackButton.SetBinding(ImageButton.ImageSourceProperty, new Binding("IsSearchActive", converter: backImageSourceConverter));
            BackButton.SetBinding(ImageButton.CommandProperty, new Binding("NavigateCommand"));
            BackButton.SetValue(ImageButton.CommandParameterProperty, MenuTargetNavigation.Back);
            BackButton.SetValue(Automation.UiIdProperty, UiId.GoBackButton);
            BindButtonSize(BackButton);
            TopMenuGrid.Children.Add(BackButton);

            var tableOfContentButton = new ImageButton();
            tableOfContentButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(tableOfContentButton, 1);
            tableOfContentButton.VerticalOptions = LayoutOptions.Center;
            tableOfContentButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_icon_show_list"));
            tableOfContentButton.SetBinding(ImageButton.CommandProperty, new Binding("NavigateCommand"));
            tableOfContentButton.SetValue(ImageButton.CommandParameterProperty, MenuTargetNavigation.Toc);
            tableOfContentButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSearchActive", converter: invertedBooleanConverter));
            tableOfContentButton.SetValue(Automation.UiIdProperty, UiId.TableOfContentButton);
            BindSearchOpacity(tableOfContentButton, 0d, 1d);
            BindButtonSize(tableOfContentButton);
            TopMenuGrid.Children.Add(tableOfContentButton);

            SwitchToAudioButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(SwitchToAudioButton, 3);
            SwitchToAudioButton.VerticalOptions = LayoutOptions.Center;
            SwitchToAudioButton.SetBinding(ImageButton.ImageSourceProperty, new Binding("Viewer.AvailableAudioIcon", converter: audioIconToSourceConverter));
            SwitchToAudioButton.SetBinding(ImageButton.CommandProperty, new Binding("NavigateCommand"));
            SwitchToAudioButton.SetValue(ImageButton.CommandParameterProperty, MenuTargetNavigation.Player);
            SwitchToAudioButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSearchActive", converter: invertedBooleanConverter));
            SwitchToAudioButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Viewer.AvailableAudioIcon", converter: audioIconToBoolConverter));
            BindSearchOpacity(SwitchToAudioButton, 0d, 1d);
            SwitchToAudioButton.SetValue(Automation.UiIdProperty, UiId.SwitchToAudioButton);
            BindButtonSize(SwitchToAudioButton);
            TopMenuGrid.Children.Add(SwitchToAudioButton);

            SettingsButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(SettingsButton, 4);
            SettingsButton.VerticalOptions = LayoutOptions.Center;
            SettingsButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_setting_button"));
            SettingsButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSearchActive", converter: invertedBooleanConverter));
            SettingsButton.SetBinding(ImageButton.CommandProperty, new Binding("ShowSettingsCommand"));
            SettingsButton.SetValue(Automation.UiIdProperty, UiId.SettingsButton);
            BindSearchOpacity(SettingsButton, 0d, 1d);
            BindButtonSize(SettingsButton);
            TopMenuGrid.Children.Add(SettingsButton);

            SearchButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(SearchButton, 5);
            SearchButton.VerticalOptions = LayoutOptions.Center;
            SearchButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_icon_search"));
            SearchButton.SetBinding(ImageButton.CommandProperty, new Binding("ActivateSearchCommand"));
            SearchButton.SetValue(Automation.UiIdProperty, UiId.SearchButton);
            BindButtonSize(SearchButton);
            var searchTransition = new SearchButtonTransitionBehavior();
            searchTransition.SetValue(SearchButtonTransitionBehavior.IsAbsoluteProperty, false);
            searchTransition.SetBinding(SearchButtonTransitionBehavior.ActiveXPositionProperty, new Binding("X", converter: searchButtonPositionConverter, source: BackButton));
            searchTransition.SetValue(SearchButtonTransitionBehavior.InActiveXPositionProperty, 0d);
            searchTransition.SetBinding(SearchButtonTransitionBehavior.IsActiveProperty, new Binding("BindingContext.IsSearchActive", source: this));
            SearchButton.Behaviors.Add(searchTransition);
            TopMenuGrid.Children.Add(SearchButton);

            var bookmarkButton = new ImageButton();
            bookmarkButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            Grid.SetColumn(bookmarkButton, 6);
            bookmarkButton.VerticalOptions = LayoutOptions.Center;
            bookmarkButton.SetBinding(ImageButton.ImageSourceProperty, new Binding("Viewer.IsBookmarkOnPage", converter: bookmarkImageConverter));
            bookmarkButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSearchActive", converter: invertedBooleanConverter));
            BindSearchOpacity(bookmarkButton, 0d, 1d);
            bookmarkButton.Margin = new Thickness(0, 0, 6, 0);
            bookmarkButton.SetBinding(ImageButton.CommandProperty, new Binding("ToggleBookmarkCommand"));
            bookmarkButton.SetValue(Automation.UiIdProperty, UiId.BookmarkButton);
            BindButtonSize(bookmarkButton);
            TopMenuGrid.Children.Add(bookmarkButton);

            var searchGrid = new Grid();
            Grid.SetColumn(searchGrid, 2);
            Grid.SetColumnSpan(searchGrid, 5);
            searchGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchActive"));
            searchGrid.SetValue(OpacityAnimationBehavior.AnimationDurationProperty, 300);
            BindSearchOpacity(searchGrid, 1d, 0d);
            searchGrid.SetBinding(OpacityAnimationBehavior.FocusOnAnimationFinishProperty, new Binding("SearchText", converter: notEmptyStringConverter));

            ViewerSearchBar.SetDynamicResource(VisualElement.StyleProperty, "MenuEntryStyle");
            ViewerSearchBar.SetBinding(Entry.TextProperty, new Binding("SearchText"));
            ViewerSearchBar.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSearchActive"));
            ViewerSearchBar.FontSize = 16;
            ViewerSearchBar.FontFamily = Ralmetra.Constants.Fonts.Roboto;
            ViewerSearchBar.SetValue(Automation.UiIdProperty, UiId.ViewerSearchEntry);
            ViewerSearchBar.HorizontalOptions = LayoutOptions.Fill;
            ViewerSearchBar.Margin = new Thickness(0, 0, 20, 0);
            ViewerSearchBar.VerticalOptions = LayoutOptions.Center;
            ViewerSearchBar.IsSpellCheckEnabled = false;
            ViewerSearchBar.IsTextPredictionEnabled = false;
            ViewerSearchBar.SetValue(MaterialEntry.FloatingHintEnabledProperty, false);
            ViewerSearchBar.ReturnType = ReturnType.Search;
            searchGrid.Children.Add(ViewerSearchBar);

            var clearSearchButton = new ImageButton();
            clearSearchButton.SetDynamicResource(VisualElement.StyleProperty, "MenuImageButtonStyle");
            clearSearchButton.VerticalOptions = LayoutOptions.Center;
            clearSearchButton.HorizontalOptions = LayoutOptions.End;
            clearSearchButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_icon_darkgrey_close"));
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanClearSearch"));
            clearSearchButton.SetBinding(ImageButton.CommandProperty, new Binding("ClearSearchTextCommand"));
            clearSearchButton.SetValue(OpacityAnimationBehavior.AnimationDurationProperty, 300);
            BindSearchOpacity(clearSearchButton, 1d, 0d);
            clearSearchButton.SetValue(Automation.UiIdProperty, UiId.ViewerClearSearchTextButton);
            clearSearchButton.Margin = new Thickness(0, 0, 12, 4);
            BindButtonSize(clearSearchButton);
            searchGrid.Children.Add(clearSearchButton);

            TopMenuGrid.Children.Add(searchGrid);
            menuBarGrid.Children.Add(TopMenuGrid);
            MainGrid.Children.Add(menuBarGrid);

            var separator = new BoxView();
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(VisualElement.StyleProperty, "MenuBoxStyle");
            separator.Margin = new Thickness(0);
            separator.HeightRequest = 1;
            separator.HorizontalOptions = LayoutOptions.Fill;
            MainGrid.Children.Add(separator);

            Content = MainGrid;
      }

      /// <summary>
      /// Width and height both bind to this view's ButtonWidth, so every menu button stays square;
      /// the binding source is this view, not the BindingContext.
      /// </summary>
      private void BindButtonSize(ImageButton button)
      {
            button.SetBinding(VisualElement.WidthRequestProperty, new Binding("ButtonWidth", source: this));
            button.SetBinding(VisualElement.HeightRequestProperty, new Binding("ButtonWidth", source: this));
      }

      /// <summary>
      /// Opacity animates between the two values as IsSearchActive flips; pass (0, 1) to fade a
      /// control out while searching and (1, 0) to fade it in.
      /// </summary>
      private static void BindSearchOpacity(BindableObject target, double activeOpacity, double inActiveOpacity)
      {
            target.SetValue(OpacityAnimationBehavior.ActiveOpacityProperty, activeOpacity);
            target.SetValue(OpacityAnimationBehavior.InActiveOpacityProperty, inActiveOpacity);
            target.SetBinding(OpacityAnimationBehavior.IsActiveProperty, new Binding("IsSearchActive"));
      }

      /// <summary>
      /// Builds a style from property/value pairs, one setter per pair; with no pairs the style has
      /// no setters.
      /// </summary>
      private static Style CreateStyle(Type targetType, params (BindableProperty Property, object Value)[] setters)
      {
            var style = new Style(targetType);
            foreach (var (property, value) in setters)
                  style.Setters.Add(new Setter { Property = property, Value = value });
            return style;
      }
}

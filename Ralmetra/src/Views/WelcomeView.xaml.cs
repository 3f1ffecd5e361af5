/*
 * Builds the welcome screen in code. Phone and tablet onboarding layouts each stack a parallax
 * background, a dark overlay, a screen carousel, a back button and an action button, and OnIdiom
 * picks one of the two. A splash logo with a spinner shows whenever ShowOnBoarding is false.
 */
namespace Ralmetra.Views;

using System;
using Ralmetra.Controls;
using Ralmetra.Controls.Behavior;
using Ralmetra.Controls.Behavior.BasedOnOrientation;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Ralmetra.Theme;
using Ralmetra.ViewModels;
using Ralmetra.ViewModels.OnBoarding;
using Optional;
using AppColors = Ralmetra.Constants.Colors;
using ImageButton = Ralmetra.Controls.ImageButton;

public partial class WelcomeView : Microsoft.Maui.Controls.ContentPage, IDisposable
{
    private WelcomeView Page;
    private Grid MainGrid;
    private Grid PhoneContentGrid;
    private ParallaxView ParallaxPhone;
    private SimpleButton LoginButtonPhone;
    private Grid TabletContentGrid;
    private TintedImage LogoTablet;
    private ParallaxView ParallaxTablet;
    private SimpleButton LoginButtonTablet;

    public WelcomeView(IWelcomeViewModel viewModel)
    {
        // The bindings are created before any context exists, so assigning the view model next
        // resolves them all.
        InitializeComponent();
        BindingContext = viewModel;
    }

    public void Dispose()
    {
        this.TearDown();
    }

    /// <summary>
    /// CurrentScreenNumber drives both the background step and the carousel index, which keeps them
    /// on the same screen.
    /// </summary>
    private void InitializeComponent()
    {
        Page = this;

        var invertedBooleanValueConverter = new InvertedBooleanValueConverter();
        Resources = new ResourceDictionary();
        Resources.Add("InvertedBooleanValueConverter", invertedBooleanValueConverter);

        SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
        NavigationPage.SetHasNavigationBar(this, false);
        Padding = new Thickness(0);
        SetBinding(SwipeRight.SwipeRightCommandProperty, new Binding("GoBackCommand"));
        this.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.RalmetraGreen, AppColors.RalmetraDarkGreen);

        var whiteImageButtonStyle = (Style)Application.Current.Resources["WhiteImageButton"];
        var whiteTintedImageStyle = (Style)Application.Current.Resources["WhiteTintedImage"];
        var disabledButtonColor = ((IMarkupExtension<Option<Color>>)new ColorOptionMarkupExtension { Value = AppColors.RalmetraYellow }).ProvideValue(null);

        MainGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };

        // Phone onboarding
        var phoneOnBoardingGrid = new Grid();
        phoneOnBoardingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOnBoarding"));

        var phoneLayersGrid = new Grid();

        var phoneBackground = new ParallaxBackgroundView(3, "onboarding_background", 0.35)
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
        };
        phoneBackground.SetValue(ScrollView.OrientationProperty, ScrollOrientation.Horizontal);
        phoneBackground.SetValue(ScrollView.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Never);
        phoneBackground.SetValue(ScrollView.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Never);
        phoneBackground.SetBinding(ParallaxBackgroundView.CurrentStepProperty, new Binding("CurrentScreenNumber"));
        phoneBackground.IsEnabled = false;
        phoneLayersGrid.Children.Add(phoneBackground);

        var phoneOverlay = new NoSpacingGrid();
        phoneOverlay.SetAppThemeColor(VisualElement.BackgroundColorProperty, LightColors.DarkOverlayBackground, DarkColors.DarkOverlayBackground);
        phoneLayersGrid.Children.Add(phoneOverlay);

        PhoneContentGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(52)),
                new RowDefinition(new GridLength(92)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(90)),
            },
        };

        var phoneScrollView = new CustomScrollView();
        Grid.SetRow(phoneScrollView, 0);
        Grid.SetRowSpan(phoneScrollView, 3);
        phoneScrollView.Effects.Add(new NoOverScrollEffect());

        var phoneParallaxGrid = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            RowSpacing = 0,
        };

        ParallaxPhone = new ParallaxView
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(0, 144, 0, 0),
        };
        ParallaxPhone.SetValue(ParallaxView.AnimationDurationProperty, 250);
        ParallaxPhone.SetValue(ParallaxView.EnableSwipeProperty, false);
        ParallaxPhone.SetValue(ParallaxView.ShowIndicatorsProperty, false);
        ParallaxPhone.SetBinding(ParallaxView.ItemsSourceProperty, new Binding("OnBoardingScreens", BindingMode.OneWay));
        ParallaxPhone.SetBinding(ParallaxView.CurrentIndexProperty, new Binding("CurrentScreenNumber", BindingMode.OneWay));
        ParallaxPhone.SetValue(ParallaxView.EnableAnimationProperty, true);
        ParallaxPhone.SetValue(ParallaxView.ItemTemplateProperty, new DataTemplate(new PhoneScreenTemplate { root = this }.LoadDataTemplate));
        phoneParallaxGrid.Children.Add(ParallaxPhone);
        phoneScrollView.Content = phoneParallaxGrid;
        PhoneContentGrid.Children.Add(phoneScrollView);

        var phoneBackButton = new ImageButton
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(4, 4, 0, 0),
            Opacity = 0,
            Style = whiteImageButtonStyle,
        };
        Grid.SetRow(phoneBackButton, 0);
        phoneBackButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowBackButton"));
        phoneBackButton.SetBinding(ImageButton.CommandProperty, new Binding("GoBackCommand"));
        phoneBackButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_icon_arrowback"));
        phoneBackButton.SetValue(OpacityAnimationBehavior.ActiveOpacityProperty, 1d);
        phoneBackButton.SetValue(OpacityAnimationBehavior.InActiveOpacityProperty, 0d);
        phoneBackButton.SetBinding(OpacityAnimationBehavior.IsActiveProperty, new Binding("ShowBackButton"));
        phoneBackButton.SetValue(OpacityAnimationBehavior.AnimationDurationProperty, 250);
        PhoneContentGrid.Children.Add(phoneBackButton);

        var phoneLogo = new TintedImage
        {
            HeightRequest = 64,
            WidthRequest = 180,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
            Style = whiteTintedImageStyle,
        };
        Grid.SetRow(phoneLogo, 0);
        Grid.SetRowSpan(phoneLogo, 2);
        phoneLogo.SetValue(Image.SourceProperty, ImageSource.FromFile("ralmetra_text_logo"));
        phoneLogo.SetValue(Image.AspectProperty, Aspect.AspectFit);
        PhoneContentGrid.Children.Add(phoneLogo);

        var phoneActionGrid = new Grid
        {
            Margin = new Thickness(20, 0, 20, 20),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End,
        };
        Grid.SetRow(phoneActionGrid, 3);

        LoginButtonPhone = new SimpleButton { HeightRequest = 50 };
        LoginButtonPhone.SetBinding(SimpleButton.VisibleTextProperty, new Binding("ActionTitle"));
        LoginButtonPhone.SetBinding(SimpleButton.ShowTextProperty, new Binding("InitInProgress", converter: invertedBooleanValueConverter));
        LoginButtonPhone.SetDynamicResource(VisualElement.StyleProperty, "SimpleButtonStyle");
        LoginButtonPhone.SetBinding(Button.CommandProperty, new Binding("GoNextCommand"));
        LoginButtonPhone.SetValue(SimpleButton.DisabledBackgroundColorProperty, disabledButtonColor);
        LoginButtonPhone.SetValue(Ralmetra.Controls.Effects.Automation.UiIdProperty, UiId.GoNextButton);
        LoginButtonPhone.IsEnabled = true;
        phoneActionGrid.Children.Add(LoginButtonPhone);

        var phoneActivityIndicator = new ActivityIndicator
        {
            Color = AppColors.RalmetraVeryLightGray,
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsRunning = true,
        };
        phoneActivityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("InitInProgress"));
        phoneActionGrid.Children.Add(phoneActivityIndicator);

        PhoneContentGrid.Children.Add(phoneActionGrid);
        phoneLayersGrid.Children.Add(PhoneContentGrid);
        phoneOnBoardingGrid.Children.Add(phoneLayersGrid);

        // Tablet onboarding
        var tabletOnBoardingGrid = new Grid();
        tabletOnBoardingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOnBoarding"));

        var tabletLayersGrid = new Grid();

        var tabletBackground = new ParallaxBackgroundView(3, "onboarding_background", 0.25)
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
        };
        tabletBackground.SetValue(ScrollView.OrientationProperty, ScrollOrientation.Horizontal);
        tabletBackground.SetValue(ScrollView.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Never);
        tabletBackground.SetBinding(ParallaxBackgroundView.CurrentStepProperty, new Binding("CurrentScreenNumber"));
        tabletBackground.IsEnabled = false;
        tabletLayersGrid.Children.Add(tabletBackground);

        var tabletOverlay = new NoSpacingGrid();
        tabletOverlay.SetAppThemeColor(VisualElement.BackgroundColorProperty, LightColors.DarkOverlayBackground, DarkColors.DarkOverlayBackground);
        tabletLayersGrid.Children.Add(tabletOverlay);

        var tabletScrollView = new CustomScrollView();
        tabletScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOnBoarding"));
        tabletScrollView.Effects.Add(new NoOverScrollEffect());

        TabletContentGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(52)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(90)),
            },
        };

        var tabletBackButton = new ImageButton
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(4, 4, 0, 0),
            Opacity = 0,
            Style = whiteImageButtonStyle,
        };
        Grid.SetRow(tabletBackButton, 0);
        tabletBackButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowBackButton"));
        tabletBackButton.SetBinding(ImageButton.CommandProperty, new Binding("GoBackCommand"));
        tabletBackButton.SetValue(ImageButton.ImageSourceProperty, ImageSource.FromFile("ic_icon_arrowback"));
        tabletBackButton.SetValue(OpacityAnimationBehavior.ActiveOpacityProperty, 1d);
        tabletBackButton.SetValue(OpacityAnimationBehavior.InActiveOpacityProperty, 0d);
        tabletBackButton.SetBinding(OpacityAnimationBehavior.IsActiveProperty, new Binding("ShowBackButton"));
        tabletBackButton.SetValue(OpacityAnimationBehavior.AnimationDurationProperty, 250);
        TabletContentGrid.Children.Add(tabletBackButton);

        LogoTablet = new TintedImage
        {
            HorizontalOptions = LayoutOptions.Fill,
            HeightRequest = 114,
            WidthRequest = 320,
            Margin = new Thickness(0, 120, 0, 0),
            VerticalOptions = LayoutOptions.Center,
            Style = whiteTintedImageStyle,
        };
        Grid.SetRow(LogoTablet, 0);
        Grid.SetRowSpan(LogoTablet, 2);
        LogoTablet.SetValue(Image.SourceProperty, ImageSource.FromFile("ralmetra_text_logo_large"));
        LogoTablet.SetValue(Image.AspectProperty, Aspect.AspectFit);
        LogoTablet.Behaviors.Add(new AdaptiveMarginBehavior
        {
            OnPortraitValue = new Thickness(0, 80, 0, 0),
            OnLandscapeValue = new Thickness(0, 30, 0, 0),
        });
        LogoTablet.Behaviors.Add(new AdaptiveHeightBehavior
        {
            OnPortraitValue = 114d,
            OnLandscapeValue = 80d,
        });
        TabletContentGrid.Children.Add(LogoTablet);

        ParallaxTablet = new ParallaxView
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
        };
        Grid.SetRow(ParallaxTablet, 2);
        ParallaxTablet.SetValue(ParallaxView.AnimationDurationProperty, 250);
        ParallaxTablet.SetValue(ParallaxView.EnableSwipeProperty, false);
        ParallaxTablet.SetValue(ParallaxView.ShowIndicatorsProperty, false);
        ParallaxTablet.SetBinding(ParallaxView.ItemsSourceProperty, new Binding("OnBoardingScreens", BindingMode.OneWay));
        ParallaxTablet.SetBinding(ParallaxView.CurrentIndexProperty, new Binding("CurrentScreenNumber", BindingMode.OneWay));
        ParallaxTablet.SetValue(ParallaxView.EnableAnimationProperty, true);
        ParallaxTablet.SetValue(ParallaxView.ItemTemplateProperty, new DataTemplate(new TabletScreenTemplate { root = this }.LoadDataTemplate));
        TabletContentGrid.Children.Add(ParallaxTablet);

        var tabletActionGrid = new Grid
        {
            Margin = new Thickness(20),
            WidthRequest = 320,
            VerticalOptions = LayoutOptions.End,
        };
        Grid.SetRow(tabletActionGrid, 3);

        LoginButtonTablet = new SimpleButton();
        LoginButtonTablet.SetBinding(SimpleButton.VisibleTextProperty, new Binding("ActionTitle"));
        LoginButtonTablet.SetBinding(SimpleButton.ShowTextProperty, new Binding("InitInProgress", converter: invertedBooleanValueConverter));
        LoginButtonTablet.SetDynamicResource(VisualElement.StyleProperty, "SimpleButtonStyle");
        LoginButtonTablet.HorizontalOptions = LayoutOptions.Fill;
        LoginButtonTablet.HeightRequest = 50;
        LoginButtonTablet.SetBinding(Button.CommandProperty, new Binding("GoNextCommand"));
        LoginButtonTablet.SetValue(SimpleButton.DisabledBackgroundColorProperty, disabledButtonColor);
        LoginButtonTablet.IsEnabled = true;
        tabletActionGrid.Children.Add(LoginButtonTablet);

        var tabletActivityIndicator = new ActivityIndicator
        {
            Color = AppColors.RalmetraVeryLightGray,
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsRunning = true,
        };
        tabletActivityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("InitInProgress"));
        tabletActionGrid.Children.Add(tabletActivityIndicator);

        TabletContentGrid.Children.Add(tabletActionGrid);
        tabletScrollView.Content = TabletContentGrid;
        tabletLayersGrid.Children.Add(tabletScrollView);
        tabletOnBoardingGrid.Children.Add(tabletLayersGrid);

        MainGrid.Children.Add((View)new OnIdiom<View>
        {
            Phone = phoneOnBoardingGrid,
            Tablet = tabletOnBoardingGrid,
        });

        // Logo shown while onboarding is hidden
        var phoneSplashGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
        };
        phoneSplashGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOnBoarding", converter: invertedBooleanValueConverter));

        var phoneSplashLogo = new FastImage
        {
            HeightRequest = 64,
            WidthRequest = 180,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
        };
        phoneSplashLogo.SetValue(Image.SourceProperty, ImageSource.FromFile("ralmetra_text_logo"));
        phoneSplashLogo.SetValue(Image.AspectProperty, Aspect.AspectFit);
        phoneSplashLogo.SetValue(FastImage.ImageWidthRequestProperty, 180d);
        phoneSplashLogo.SetValue(FastImage.ImageHeightRequestProperty, 64d);
        phoneSplashGrid.Children.Add(phoneSplashLogo);

        phoneSplashGrid.Children.Add(new ActivityIndicator
        {
            Color = Microsoft.Maui.Graphics.Colors.White,
            Margin = new Thickness(0, 108, 16, 0),
            HeightRequest = 30,
            WidthRequest = 30,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            IsRunning = true,
            IsVisible = true,
        });

        var tabletSplashGrid = new NoSpacingGrid
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
        };
        tabletSplashGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOnBoarding", converter: invertedBooleanValueConverter));

        var tabletSplashLogo = new FastImage
        {
            HeightRequest = 114,
            WidthRequest = 321,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
        };
        tabletSplashLogo.SetValue(Image.SourceProperty, ImageSource.FromFile("ralmetra_text_logo_large"));
        tabletSplashLogo.SetValue(Image.AspectProperty, Aspect.AspectFill);
        tabletSplashLogo.SetValue(FastImage.ImageWidthRequestProperty, 321d);
        tabletSplashLogo.SetValue(FastImage.ImageHeightRequestProperty, 114d);
        tabletSplashGrid.Children.Add(tabletSplashLogo);

        tabletSplashGrid.Children.Add(new ActivityIndicator
        {
            Color = Microsoft.Maui.Graphics.Colors.White,
            Margin = new Thickness(0, 200, 36, 0),
            HeightRequest = 40,
            WidthRequest = 40,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsRunning = true,
            IsVisible = true,
        });

        MainGrid.Children.Add((View)new OnIdiom<View>
        {
            Phone = phoneSplashGrid,
            Tablet = tabletSplashGrid,
        });

        Content = MainGrid;
    }
}

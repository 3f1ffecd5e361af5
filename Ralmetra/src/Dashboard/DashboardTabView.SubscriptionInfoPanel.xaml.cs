/*
 * Builds the view tree for a dashboard subscription-info panel in code and wraps it in a
 * DataTemplate, so each item gets its own tree bound to an IInfoPanel-shaped binding context. A
 * clipped, rounded grid layers a background image under a three-row content grid (title,
 * description, action area). That grid sits in a shadowed Panel inside a root grid sized by a
 * behavior. Converters and styles are looked up in the page resources first, then in the
 * application resources, and some values are picked by device idiom.
 */
using Ralmetra.Dashboard.Panels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using AppColors = Ralmetra.Constants.Colors;
using AppFonts = Ralmetra.Constants.Fonts;
using Automation = Ralmetra.Controls.Effects.Automation;
using LayoutInfo = Ralmetra.Mobile.UI.LayoutInfo;
using RoundedCornersEffect = Ralmetra.Controls.Effects.RoundedCornersEffect;
using UiId = Ralmetra.Controls.Effects.UiId;

namespace Ralmetra.Dashboard;

public partial class DashboardTabView : Ralmetra.Controls.MainScreenTabPage
{
	internal DataTemplate CreateSubscriptionInfoPanelTemplate()
	{
		// The method group is called once per realized item, so no view instance is shared between
		// items.
		return new DataTemplate(CreateSubscriptionInfoPanel);
	}

	private View CreateSubscriptionInfoPanel()
	{
		var backgroundImage = new Ralmetra.Controls.FastImage
		{
			Aspect = Aspect.AspectFill,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill
		};
		// The Panel below binds Kind through the same converter with converterParameter "True" for
		// its own background source.
		backgroundImage.SetBinding(Image.SourceProperty,
			new Binding(nameof(IInfoPanel.Kind), converter: FindStaticResource("PanelKindToImageSourceConverter") as IValueConverter));
		// Width and height both bind to DashboardPanelMaxWidth, so the requested image size is
		// square.
		backgroundImage.SetBinding(Ralmetra.Controls.FastImage.ImageWidthRequestProperty,
			new Binding("DashboardPanelMaxWidth", source: LayoutInfo.Instance));
		backgroundImage.SetBinding(Ralmetra.Controls.FastImage.ImageHeightRequestProperty,
			new Binding("DashboardPanelMaxWidth", source: LayoutInfo.Instance));

		var titleLabel = new Ralmetra.Controls.Label
		{
			Style = FindStaticResource("WhiteLabel") as Style,
			FontSize = 24,
			FontFamily = AppFonts.MontserratSemiBold,
			LineBreakMode = LineBreakMode.WordWrap
		};
		Grid.SetRow(titleLabel, 0);
		titleLabel.SetBinding(Label.TextProperty, nameof(IInfoPanel.Title));
		titleLabel.SetValue(Automation.UiIdProperty, UiId.SubscriptionInfoTitleLabel);

		var descriptionLabel = new Ralmetra.Controls.Label
		{
			Style = FindStaticResource("WhiteLabel") as Style,
			FontSize = 12,
			LineBreakMode = LineBreakMode.WordWrap
		};
		Grid.SetRow(descriptionLabel, 1);
		// An empty Description hides the label through NotEmptyStringConverter; the label still
		// sits in the Star row.
		descriptionLabel.SetBinding(VisualElement.IsVisibleProperty,
			new Binding(nameof(IInfoPanel.Description), converter: FindStaticResource("NotEmptyStringConverter") as IValueConverter));
		descriptionLabel.SetBinding(Label.TextProperty, nameof(IInfoPanel.Description));
		descriptionLabel.SetValue(Automation.UiIdProperty, UiId.SubscriptionInfoDescriptionLabel);

		var actionButton = new Ralmetra.Controls.SimpleButton
		{
			HeightRequest = 50,
			HorizontalOptions = LayoutOptions.Fill
		};
		actionButton.SetBinding(Button.TextProperty, nameof(IInfoPanel.ActionTitle));
		// While InProgress is true, the inverted converter hides the text and the binding below
		// disables the button. The spinner, in the same action-grid cell, becomes visible at that
		// point. The yellow disabled background keeps the button coloured while busy.
		actionButton.SetBinding(Ralmetra.Controls.SimpleButton.ShowTextProperty,
			new Binding(nameof(IInfoPanel.InProgress), converter: FindStaticResource("InvertedBooleanValueConverter") as IValueConverter));
		actionButton.SetDynamicResource(VisualElement.StyleProperty, "SimpleButtonStyle");
		actionButton.SetBinding(Button.CommandProperty, nameof(IInfoPanel.Command));
		actionButton.SetValue(Ralmetra.Controls.SimpleButton.DisabledBackgroundColorProperty,
			new Ralmetra.Controls.ColorOptionMarkupExtension { Value = AppColors.RalmetraYellow }.ProvideValue(null));
		actionButton.SetBinding(VisualElement.IsEnabledProperty,
			new Binding(nameof(IInfoPanel.InProgress), converter: FindStaticResource("InvertedBooleanValueConverter") as IValueConverter));
		// An empty ActionTitle hides the button entirely, whatever InProgress is.
		actionButton.SetBinding(VisualElement.IsVisibleProperty,
			new Binding(nameof(IInfoPanel.ActionTitle), converter: FindStaticResource("NotEmptyStringConverter") as IValueConverter));
		actionButton.SetValue(Automation.UiIdProperty, UiId.SubscriptionInfoActionButton);

		var progressIndicator = new ActivityIndicator
		{
			Color = AppColors.RalmetraVeryLightGray,
			HeightRequest = 30,
			WidthRequest = 30,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			IsRunning = true
		};
		progressIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(IInfoPanel.InProgress));

		// On phones the action area fills the width; on tablets it is start-aligned.
		var actionGrid = new Grid
		{
			HorizontalOptions = OnIdiomValue(LayoutOptions.Fill, LayoutOptions.Start)
		};
		Grid.SetRow(actionGrid, 2);
		actionGrid.Behaviors.Add(new Ralmetra.Controls.Behavior.DashboardPanelButtonWidthBehavior());
		actionGrid.Children.Add(actionButton);
		actionGrid.Children.Add(progressIndicator);

		// The Star middle row takes the leftover height, which keeps the action grid at the
		// bottom. The margin is 20 all round on phones, and 50 horizontal by 20 vertical on
		// tablets.
		var contentGrid = new Grid
		{
			RowSpacing = 10,
			Margin = OnIdiomValue(new Thickness(20), new Thickness(50, 20)),
			RowDefinitions =
			{
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Star },
				new RowDefinition { Height = GridLength.Auto }
			}
		};
		contentGrid.Children.Add(titleLabel);
		contentGrid.Children.Add(descriptionLabel);
		contentGrid.Children.Add(actionGrid);

		// Clipping with a radius of 4 matches the Panel CornerRadius of 4. The image is added
		// first so the content grid draws over it.
		var clipGrid = new Grid
		{
			IsClippedToBounds = true
		};
		clipGrid.SetValue(RoundedCornersEffect.CornerRadiusProperty, new Thickness(4));
		clipGrid.Children.Add(backgroundImage);
		clipGrid.Children.Add(contentGrid);

		var panel = new Ralmetra.Controls.Panel
		{
			BackgroundColor = Colors.Transparent,
			Padding = new Thickness(0),
			Margin = new Thickness(0, 4),
			CornerRadius = 4,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			Shadow = CreatePanelShadow(),
			Content = clipGrid
		};
		panel.SetBinding(Ralmetra.Controls.Panel.BackgroundSourceProperty,
			new Binding(nameof(IInfoPanel.Kind), converter: FindStaticResource("PanelKindToImageSourceConverter") as IValueConverter, converterParameter: "True"));
		panel.SetValue(Automation.UiIdProperty, UiId.SubscriptionInfoPanel);

		// On iOS the panel gets 5 horizontal and 10 vertical padding; other platforms get none.
		var root = new Grid
		{
			Margin = new Thickness(0),
			RowSpacing = 0,
			ColumnSpacing = 0,
			Padding = DeviceInfo.Platform == DevicePlatform.iOS ? new Thickness(5, 10) : new Thickness(0)
		};
		root.Behaviors.Add(new Ralmetra.Controls.Behavior.DashboardPanelSizeBehavior
		{
			VerticalMargin = 8,
			HorizontalMargin = 0
		});
		root.Children.Add(panel);

		return root;
	}

	/// <summary>
	/// Android uses a soft 10-radius shadow and iOS a tight 1-radius one. Any other platform gets
	/// null, which leaves the panel without a shadow.
	/// </summary>
	private static Shadow CreatePanelShadow()
	{
		if (DeviceInfo.Platform == DevicePlatform.Android)
		{
			return new Shadow
			{
				Brush = Brush.Black,
				Opacity = 0.8f,
				Radius = 10,
				Offset = new Point(0, 0.5)
			};
		}

		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			return new Shadow
			{
				Brush = Brush.Black,
				Opacity = 0.8f,
				Radius = 1,
				Offset = new Point(0.5, 0.5)
			};
		}

		return null;
	}

	/// <summary>
	/// Idioms other than phone and tablet, such as desktop, get default(T). For the content margin
	/// that is a zero Thickness.
	/// </summary>
	private static T OnIdiomValue<T>(T phone, T tablet)
	{
		if (DeviceInfo.Idiom == DeviceIdiom.Phone)
		{
			return phone;
		}

		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
		{
			return tablet;
		}

		return default;
	}

	/// <summary>
	/// Returns null when neither dictionary has the key. Callers cast with "as", so a missing key
	/// passes a null converter or style on silently instead of throwing.
	/// </summary>
	private object FindStaticResource(string key)
	{
		if (Resources != null && Resources.TryGetValue(key, out var value))
		{
			return value;
		}

		if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
		{
			return value;
		}

		return null;
	}
}

/*
 * Builds the dialog popup page in code: fonts live in shared base styles, AddThemeStyles layers
 * Day, Night and Sepia colours on top through CreateStyle, and four data templates feed a
 * DialogTemplateSelector. Accessibility, automation and cancel bindings all read from Model in the
 * binding context.
 */
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Controls.Animations;
using Ralmetra.Controls.Behavior;
using Ralmetra.Controls.Converters;
using Ralmetra.Controls.Effects;
using Ralmetra.Theme;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Mopups.Animations;
using Mopups.Pages;
using CheckBox = Ralmetra.Controls.CheckBox;
using Colors = Ralmetra.Constants.Colors;
using Label = Microsoft.Maui.Controls.Label;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Platform;
using Prism.Navigation;

namespace Ralmetra.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialogView : DialogPage
{
    public DialogView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Background taps never close the page directly; the behavior forwards them to
    /// Model.CancelCommand, and only Android dims and animates the backdrop.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ResourceDictionary();
        Resources = resources;

        resources.Add("DialogFrameStyle", new Style(typeof(DialogFrame)));

        var baseTitleStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 20d },
                new Setter { Property = Label.FontFamilyProperty, Value = Fonts.RobotoMedium }
            }
        };
        resources.Add("BaseDialogTitleStyle", baseTitleStyle);
        resources.Add("DialogTitleStyle", new Style(typeof(Label)) { BasedOn = baseTitleStyle });

        var baseContentStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = 16d },
                new Setter { Property = Label.FontFamilyProperty, Value = Fonts.RobotoRegular }
            }
        };
        resources.Add("BaseDialogContentStyle", baseContentStyle);
        resources.Add("DialogContentStyle", new Style(typeof(Label)) { BasedOn = baseContentStyle });

        resources.Add("CheckboxStyle", new Style(typeof(CheckBox)));
        resources.Add("CheckboxLabelStyle", new Style(typeof(Label)));

        AddThemeStyles(resources, "Day", baseTitleStyle, baseContentStyle,
            LightColors.DialogBackground,
            LightColors.PrimaryLabelTextColor,
            LightColors.PrimaryLabelTextColor,
            LightColors.SecondaryLabelTextColor,
            LightColors.SecondaryLabelTextColor);

        AddThemeStyles(resources, "Night", baseTitleStyle, baseContentStyle,
            DarkColors.DialogBackground,
            DarkColors.PrimaryLabelTextColor,
            DarkColors.PrimaryLabelTextColor,
            DarkColors.SecondaryLabelTextColor,
            DarkColors.SecondaryLabelTextColor);

        AddThemeStyles(resources, "Sepia", baseTitleStyle, baseContentStyle,
            Colors.SepiaLight,
            Colors.SepiaDark,
            Colors.SepiaDark,
            Colors.SepiaDark,
            Colors.SepiaDark);

        resources.Add("NotEmptyStringConverter", new NotEmptyStringToBoolConverter { PositiveValue = true, NegativeValue = false });
        resources.Add("NotNullToBoolConverter", new NullToBoolConverter { PositiveValue = true, NegativeValue = false });

        var simpleMessageTemplate = new DataTemplate(LoadSimpleMessageTemplate);
        resources.Add("SimpleMessageTemplate", simpleMessageTemplate);
        var buttonlessTemplate = new DataTemplate(LoadButtonlessTemplate);
        resources.Add("ButtonlessTemplate", buttonlessTemplate);
        var checkboxTemplate = new DataTemplate(LoadCheckboxTemplate);
        resources.Add("CheckboxTemplate", checkboxTemplate);
        var longMessageTemplate = new DataTemplate(LoadLongMessageTemplate);
        resources.Add("LongMessageTemplate", longMessageTemplate);

        resources.Add("DialogTemplateSelector", new DialogTemplateSelector
        {
            SimpleTemplate = simpleMessageTemplate,
            ButtonlessTemplate = buttonlessTemplate,
            CheckboxTemplate = checkboxTemplate,
            LongMessageTemplate = longMessageTemplate
        });

        if (DeviceInfo.Platform == DevicePlatform.Android)
            BackgroundColor = Colors.Black50Transparent;
        else if (DeviceInfo.Platform == DevicePlatform.iOS)
            BackgroundColor = Colors.Transparent;

        CloseWhenBackgroundIsClicked = false;

        SetBinding(Accessibility.DescriptionProperty, new Binding("Model.AccessibilityDescription"));
        SetBinding(Automation.UiIdProperty, new Binding("Model.AutomationId"));

        var backgroundTappedBehavior = new PopupPageBackgroundTappedBehavior();
        backgroundTappedBehavior.SetBinding(PopupPageBackgroundTappedBehavior.BackgroundTappedCommandProperty, new Binding("Model.CancelCommand"));
        Behaviors.Add(backgroundTappedBehavior);

        Animation = new RalmetraPopupFadeAnimation
        {
            DurationIn = 200,
            DurationOut = 200,
            TargetBackgroundColor = Colors.Black50Transparent,
            HasBackgroundAnimation = DeviceInfo.Platform == DevicePlatform.Android
        };
    }

    /// <summary>
    /// Each theme adds five keys prefixed with its name, so Night yields NightDialogFrameStyle
    /// through NightCheckboxLabelStyle. Title and content styles inherit their fonts from the
    /// bases.
    /// </summary>
    private static void AddThemeStyles(
        ResourceDictionary resources,
        string theme,
        Style baseTitleStyle,
        Style baseContentStyle,
        Color frameBackground,
        Color titleTextColor,
        Color contentTextColor,
        Color checkboxTextColor,
        Color checkboxLabelTextColor)
    {
        resources.Add($"{theme}DialogFrameStyle", CreateStyle(typeof(DialogFrame), VisualElement.BackgroundColorProperty, frameBackground));
        resources.Add($"{theme}DialogTitleStyle", CreateStyle(typeof(Label), Label.TextColorProperty, titleTextColor, baseTitleStyle));
        resources.Add($"{theme}DialogContentStyle", CreateStyle(typeof(Label), Label.TextColorProperty, contentTextColor, baseContentStyle));
        resources.Add($"{theme}CheckboxStyle", CreateStyle(typeof(CheckBox), CheckBox.TextColorProperty, checkboxTextColor));
        resources.Add($"{theme}CheckboxLabelStyle", CreateStyle(typeof(Label), Label.TextColorProperty, checkboxLabelTextColor));
    }

    /// <summary>
    /// The style has one setter and inherits nothing unless basedOn is passed.
    /// </summary>
    private static Style CreateStyle(Type targetType, BindableProperty property, object value, Style basedOn = null)
    {
        var style = new Style(targetType) { BasedOn = basedOn };
        style.Setters.Add(new Setter { Property = property, Value = value });
        return style;
    }
}

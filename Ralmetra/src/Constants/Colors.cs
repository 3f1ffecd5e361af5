/*
 * Holds the app's shared palette as static read-only Color fields, built from hex strings, from
 * float or double channel values, or from other fields. Static field initializers run in textual
 * order on the first access to the class, so any field that copies or derives from another must
 * stay below its source. Two fields ask the IoC container for IPlatformInfo during that
 * initialization, so the container must already resolve it before any colour here is read.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Constants;

public static class Colors
{
    /// <summary>
    /// A six-digit hex string gives a fully opaque colour, while an eight-digit one is read as
    /// alpha first, then red, green and blue.
    /// </summary>
    public static readonly Color RalmetraGreen = Color.FromArgb("#02A276");
    
    /// <summary>
    /// Same green as RalmetraGreen with alpha byte 0x4C, that is 76/255 or about 30% opacity; the
    /// 90 and 95 variants below use E5 and F2 the same way.
    /// </summary>
    public static readonly Color RalmetraGreen30 = Color.FromArgb("#4C02A276");
    
    public static readonly Color RalmetraGreen90 = Color.FromArgb("#E502A276");
    
    public static readonly Color RalmetraGreen95 = Color.FromArgb("#F202A276");
    
    public static readonly Color RalmetraDarkGreen = Color.FromArgb("#02825E");

    /// <summary>
    /// Channels are floats from 0 to 1, so this is roughly red 51, green 54, blue 150 on a 0–255
    /// scale, and it is fully opaque.
    /// </summary>
    public static readonly Color RalmetraDarkBlue = new Color(0.2f, 0.21f, 0.59f);

    public static readonly Color RalmetraRed = Color.FromArgb("#F84E5D");
    
    public static readonly Color RalmetraRedError = Color.FromArgb("#FF3B30");
    
    public static readonly Color RalmetraYellow = Color.FromArgb("#FFDC78");
    
    public static readonly Color RalmetraVeryDarkGray = Color.FromArgb("#141414");

    public static readonly Color RalmetraDarkGray = Color.FromArgb("#353535");
    
    public static readonly Color RalmetraDarkGray10 = Color.FromArgb("#14353535");
    
    public static readonly Color RalmetraDarkGray50 = Color.FromArgb("#80353535");
    
    public static readonly Color RalmetraDarkGray70 = Color.FromArgb("#B2353535");
    
    public static readonly Color RalmetraDarkGray80 = Color.FromArgb("#CC353535");
    
    public static readonly Color RalmetraLightGray = Color.FromArgb("#6B6B6B");
    
    public static readonly Color RalmetraVeryLightGray = Color.FromArgb("#CCCCCC");
    
    public static readonly Color RalmetraWhite = Color.FromArgb("#F4F4F4");
    
    public static readonly Color RalmetraWhite10 = Color.FromArgb("#1AF4F4F4");
    
    public static readonly Color RalmetraWhite50 = Color.FromArgb("#80F4F4F4");
    
    /// <summary>
    /// FromRgba with doubles takes each channel from 0 to 1, so this is black at 10% opacity.
    /// </summary>
    public static readonly Color SeparatorLight = Color.FromRgba(0, 0, 0, 0.1);
    
    public static readonly Color SeparatorDark = Color.FromRgba(1, 1, 1, 0.2);
    
    public static readonly Color Transparent = Color.FromRgba(0, 0, 0, 0);
        
    public static readonly Color Black10Transparent = Color.FromRgba(0, 0, 0, 0.1);
    
    public static readonly Color Black20Transparent = Color.FromRgba(0, 0, 0, 0.2);
    
    public static readonly Color Black30Transparent = Color.FromRgba(0, 0, 0, 0.3);
    
    public static readonly Color White10Transparent = Color.FromRgba(1, 1, 1, 0.05);
    
    public static readonly Color White15Transparent = Color.FromRgba(1, 1, 1, 0.15);
    
    public static readonly Color White20Transparent = Color.FromRgba(1, 1, 1, 0.2);
    
    public static readonly Color White25Transparent = Color.FromRgba(1, 1, 1, 0.25);
    
    public static readonly Color White30Transparent = Color.FromRgba(1, 1, 1, 0.3);
    
    public static readonly Color White40Transparent = Color.FromRgba(1, 1, 1, 0.4);
    
    public static readonly Color White75Transparent = Color.FromRgba(1, 1, 1, 0.75);

    /// <summary>
    /// Eight-digit form again: alpha 0x80 is 128/255, just over 50% white.
    /// </summary>
    public static readonly Color White50Transparent = Color.FromArgb("#80FFFFFF");
    
    public static readonly Color White53Transparent = Color.FromArgb("#88FFFFFF");

    public static readonly Color Black50Transparent = Color.FromArgb("#80000000");
    
    public static readonly Color Black80Transparent = Color.FromArgb("#CC000000");
    
    public static readonly Color Black90Transparent = Color.FromArgb("#E5000000");
    
    public static readonly Color Red50Transparent = Color.FromArgb("80FF0000");
    
    public static readonly Color FacebookBrand = Color.FromArgb("#3B5998");
    
    public static readonly Color PlayBrand = Color.FromArgb("#664079");
    
    public static readonly Color TalvoZoBrand = Color.FromArgb("#ED008C");
    
    /// <summary>
    /// Copies RalmetraWhite, which only works because that field is declared and initialized above;
    /// moved above it, this would read the still-unset value.
    /// </summary>
    public static readonly Color PageBackground = RalmetraWhite;
    
    public static readonly Color SwitchButtonsBackground = Color.FromArgb("#E4E4E4");

    /// <summary>
    /// Chosen once, at class initialization, from the platform resolved through the IoC container:
    /// Android gets plain #D4D4D4, and every other platform gets the same grey with alpha scaled by
    /// 0.8, so 1.0 × 0.8 gives 80% opacity.
    /// </summary>
    public static readonly Color PressedControl = IoCContainer.Instance.Resolve<IPlatformInfo>().IsDroid
        ? Color.FromArgb("#D4D4D4")
        : Color.FromArgb("#D4D4D4").MultiplyAlpha(0.8f);
    
    /// <summary>
    /// Opaque RalmetraLightGray with alpha multiplied by 0.2, giving a 20%-opacity overlay of the
    /// same hue.
    /// </summary>
    public static readonly Color FlatButtonGreyPressedColor = RalmetraLightGray.MultiplyAlpha(0.2f);
    
    public static readonly Color FlatButtonWhitePressedColor = Microsoft.Maui.Graphics.Colors.White.MultiplyAlpha(0.5f);

    public static readonly Color DarkGrey = Color.FromArgb("#19000000");

    public static readonly Color RalmetraLightGreen = Color.FromArgb("#FF19A373");

    public static readonly Color NightFont = RalmetraVeryLightGray;

    public static readonly Color DisabledSepiaDark = Color.FromArgb("#195C4C35");

    public static readonly Color Sepia = Color.FromArgb("#FCF5E3");
    
    public static readonly Color SepiaLight = Color.FromArgb("#FDF6E3");
    
    public static readonly Color SepiaLight40 = Color.FromArgb("#66FDF6E3");
    
    public static readonly Color SepiaLight90 = Color.FromArgb("#E5FDF6E3");
    
    public static readonly Color SepiaDark = Color.FromArgb("#5C4C35");
    
    /// <summary>
    /// Alpha 0x40 is 64/255, about 25%, over the SepiaDark colour.
    /// </summary>
    public static readonly Color SepiaDark25 = Color.FromArgb("#405C4C35");
    
    public static readonly Color SepiaDark50 = Color.FromArgb("#805C4C35");
    
    public static readonly Color SepiaDark75 = Color.FromArgb("#C05C4C35");
    
    public static readonly Color SepiaToolbar = Color.FromArgb("#E9E1CD");
    
    public static readonly Color SepiaModeBorderColor = Color.FromArgb("#ECE4D0");

    public static readonly Color ItemSeparatorColor = Color.FromArgb("#1A000000");
    
    public static readonly Color LightTrashButtonColor = Color.FromArgb("E7E7E7");
    
    /// <summary>
    /// Aliases RalmetraRedError, so the two always match.
    /// </summary>
    public static readonly Color ListContextActionRed = RalmetraRedError;
    
    public static readonly Color FormatIconDownloaded = Microsoft.Maui.Graphics.Colors.Black;
    
    public static readonly Color FormatIconNotDownloaded = Color.FromArgb("#AFAFAF");
    
    public static readonly Color ToastColor = Color.FromArgb("#DCDCDC");

    /// <summary>
    /// Like PressedControl, this is fixed at class initialization: Android uses the opaque
    /// SepiaDark, and other platforms use the translucent DarkGrey, both of which must be declared
    /// above this line.
    /// </summary>
    public static readonly Color SepiaSliderBackground = IoCContainer.Instance.Resolve<IPlatformInfo>().IsDroid
        ? SepiaDark
        : DarkGrey;

    public static readonly Color AppStoreWhite = Color.FromArgb("#FAFAFA");

    public static readonly Color AppStoreLink = Color.FromArgb("#AAAAAA");

    public static readonly Color RippleColor = Color.FromArgb("5A6B6B6B");
    
    public static readonly Color DefaultQuoteColor = Color.FromArgb("#02A276");
    
    public static readonly Color GreenQuoteColor = Color.FromArgb("#02A276");
    
    public static readonly Color OrangeQuoteColor = Color.FromArgb("#E29C00");
    
    public static readonly Color RedQuoteColor = Color.FromArgb("#EB5C5F");
    
    public static readonly Color PurpleQuoteColor = Color.FromArgb("#6A4F9B");
    
    public static readonly Color BlueQuoteColor = Color.FromArgb("#00ADE9");
}

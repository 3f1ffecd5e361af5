/*
 * Supplies per-platform font family strings: each property calls GetFont with an Android value, a
 * resource path followed by '#' and the family name, and an iOS value, the bare font name. The
 * properties are recomputed on every read and return an empty string on platforms other than
 * Android and iOS. GetPropertyValue lets callers look a font up by its property name through
 * reflection.
 */
using System.Reflection;

namespace Ralmetra.Constants;

public static class Fonts
{
    public static string MontserratBold => GetFont("Fonts/Montserrat-Bold.otf#Montserrat-Bold", "Montserrat-Bold");

    public static string MontserratRegular => GetFont(
        "Fonts/Montserrat-Regular.otf#Montserrat-Regular",
        "Montserrat-Regular");

    public static string MontserratSemiBold => GetFont(
        "Fonts/Montserrat-SemiBold.otf#Montserrat-SemiBold",
        "Montserrat-SemiBold");

    public static string MontserratMedium => GetFont(
        "Fonts/Montserrat-Medium.otf#Montserrat-Medium",
        "Montserrat-Medium");
    
    public static string RobotoMedium => GetFont("Fonts/Roboto-Medium.ttf#Roboto-Medium", "Roboto-Medium");

    public static string RobotoRegular => GetFont("Fonts/Roboto-Regular.ttf#Roboto-Regular", "Roboto-Regular");
    
    public static string DroidSerif => GetFont("Fonts/DroidSerif.ttf#Droid-Serif", "DroidSerif");
        
    public static string DejaVuSerif => GetFont("Fonts/DejaVuSerif.ttf#DejaVu-Serif", "DejaVuSerif");

    public static string Inconsolata => GetFont("Fonts/Inconsolata.otf#Inconsolata", "Inconsolata");

    public static string LiberationSerif => GetFont("Fonts/LiberationSerif.ttf#Liberation-Serif", "LiberationSerif");

    public static string Neuton => GetFont("Fonts/Neuton.ttf#Neuton", "Neuton");

    public static string ParatypeSans => GetFont("Fonts/PT.ttf#Paratype-Sans", "PT");

    public static string Roboto => GetFont("Fonts/Roboto.ttf#Roboto", "Roboto");

    public static string Sanchez => GetFont("Fonts/Sanchez.otf#Sanchez", "Sanchez");

    public static string OpenDyslexic => GetFont("Fonts/OpenDyslexic-Regular.otf#OpenDyslexic", "OpenDyslexic");
    
    /// <summary>
    /// Reuses Roboto as the Android value, so Android gets Roboto's path; on iOS Roboto's own
    /// result is ignored and the name Arial is returned.
    /// </summary>
    public static string Arial => GetFont(Roboto, "Arial");
    
    public static string ArialBold => GetFont(RobotoMedium, "Arial-BoldMT");
    
    public static string GetPropertyValue(string fontName)
    {
        // Type.GetProperty matches public properties by exact, case-sensitive name, so
        // "robotoRegular" finds nothing, and a null name throws ArgumentNullException.
        var property = typeof(Fonts).GetProperty(fontName);
        if (property != null)
        {
            return property.GetValue(null) as string;
        }

        // Unknown names fall back to MontserratBold rather than returning null.
        return MontserratBold;
    }

    private static string GetFont(string android = "", string iOS = "")
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return android;
        }

        return DeviceInfo.Platform == DevicePlatform.iOS ? iOS : string.Empty;
    }
}

using Microsoft.Maui.Controls;

namespace Ralmetra.Extensions;

public static class IdiomExtensions
{
    /// <summary>
    /// A tablet gets the larger text and wider margins of the screens that size by the device.
    /// </summary>
    public static bool IsTablet(this TargetIdiom idiom) => idiom == TargetIdiom.Tablet;
}

namespace Ralmetra.UI;

/// <summary>
/// Sizes shared by the pages' layouts.
/// </summary>
public static class UiConstants
{
    /// <summary>
    /// The widest a page's text content grows (a tablet's screen leaves space beside it), in
    /// device-independent units.
    /// </summary>
    public const double MaxContentWidth = 600;
}

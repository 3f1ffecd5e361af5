/*
 * Extends the shared layout info with flat button and car mode margins and a flat button height in
 * dp.
 */
using Ralmetra.Mobile.Common;
using Microsoft.Maui;

namespace Ralmetra.Mobile.UI;

public interface IFormsLayout : ILayoutInfo
{
    Thickness FlatButtonMargin { get; }
    int FlatButtonHeightDp { get; }

    Thickness CarModeMargin { get; }
    Thickness CarModeDonutMargin { get; }
}

using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A grid whose rows and columns touch: no row or column spacing unless set.
/// </summary>
public class NoSpacingGrid : Grid
{
    public NoSpacingGrid()
    {
        RowSpacing = 0;
        ColumnSpacing = 0;
    }
}

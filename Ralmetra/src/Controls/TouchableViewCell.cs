using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A list cell that answers a touch as a whole row (the list's ItemTapped): the platform gives it the
/// touch feedback background (TouchableViewCellRenderer), where a plain cell has none.
/// </summary>
public class TouchableViewCell : ViewCell
{
}

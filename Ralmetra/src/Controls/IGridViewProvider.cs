/*
 * Grid calls to reload all data or scroll to an item index, optionally animated.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface IGridViewProvider
{
    void ReloadData();
    void ScrollToItemWithIndex(int index, bool animated);
}

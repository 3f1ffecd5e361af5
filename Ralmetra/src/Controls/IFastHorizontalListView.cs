/*
 * Horizontal fast list that adds only a tap command to IFastListView.
 */
using System.Windows.Input;

namespace Ralmetra.Controls;

public interface IFastHorizontalListView : IFastListView
{
    ICommand TappedCommand { get; set; }
}

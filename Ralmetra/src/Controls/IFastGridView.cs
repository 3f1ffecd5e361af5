/*
 * Grid form of the fast list, adding minimum item width, row height and a tap command.
 */
using System.Windows.Input;

namespace Ralmetra.Controls;

public interface IFastGridView : IFastListView
{
    double MinItemWidth { get; set; }

    int RowHeight { get; set; }

    ICommand TappedCommand { get; set; }
}

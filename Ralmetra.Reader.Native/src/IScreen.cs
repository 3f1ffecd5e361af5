/*
 * Describes the display: how many rows, items, list entries and shelves fit on screen, plus
 * orientation, colour support and pixel size.
 */
namespace Ralmetra.Reader.Native
{

    public enum ScreenOrientation
    {
        NORMAL,
        TURNED
    };

    public interface IScreen
    {
        int RowsOnScreen {get;}
        int ItemsInRow {get;}
        int ListItemsOnScreen {get;}
        int ShelvesOnScreen {get;}

        ScreenOrientation Orientation { get; set; }

        bool IsColor { get; }

        int Width { get;}
        int Height { get;}
    }
}

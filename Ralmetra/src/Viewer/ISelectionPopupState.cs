/*
 * Declares the geometry for placing a text selection popup: the selection end points, popup and
 * page sizes, page margin and column layout.
 */
using Microsoft.Maui.Graphics;

namespace Ralmetra.Viewer
{
    public interface ISelectionPopupState
    {
        (Point startPoint, Point endPoint) SelectionCoords { get; }
        Size PopupSize { get; }
        Size PageSize { get; }
        double PageMargin { get; }
        bool HasTwoColumns { get; }
    }
}

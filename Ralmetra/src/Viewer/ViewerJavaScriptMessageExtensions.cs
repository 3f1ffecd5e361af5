using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.Viewer
{
    public static class ViewerJavaScriptMessageExtensions
    {
        /// <summary>
        /// The selection's start and end points; None unless the message carries all four values.
        /// </summary>
        public static Option<(Point start, Point end)> GetSelectionCoords(this IViewerJavaScriptMessage message) =>
            message.SelectionStartX.HasValue && message.SelectionStartY.HasValue && message.SelectionEndX.HasValue && message.SelectionEndY.HasValue
                ? Option.Some((new Point(message.SelectionStartX.Value, message.SelectionStartY.Value), new Point(message.SelectionEndX.Value, message.SelectionEndY.Value)))
                : Option.None<(Point start, Point end)>();
    }
}

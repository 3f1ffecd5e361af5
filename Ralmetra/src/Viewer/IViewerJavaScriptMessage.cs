/*
 * Carries the start and end coordinates of a selection from a JavaScript message, each nullable.
 */
namespace Ralmetra.Viewer
{
    public interface IViewerJavaScriptMessage
    {
        double? SelectionStartX { get; }
        double? SelectionStartY { get; }
        double? SelectionEndX { get; }
        double? SelectionEndY { get; }
    }
}

/*
 * Declares an update of a font's preview image that yields an optional string.
 */
using Ralmetra.Viewer.Font.TTF;

namespace Ralmetra.Viewer.Font
{
    public interface IViewerFontPreviewGenerator
    {
        Optional.Option<string> UpdateImagePreview(ViewerFont viewerFont);
    }
}

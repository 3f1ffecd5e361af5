/*
 * Declares a font source that lists all fonts or only internal ones and has a separate Init step.
 */
using System.Collections.Generic;

namespace Ralmetra.Viewer.Font
{
    public interface IViewerFontRepository
    {
        IEnumerable<ViewerFont> GetFonts();
        IEnumerable<ViewerFont> GetInternalFonts();
        void Init();
    }
}

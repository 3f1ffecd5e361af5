/*
 * Declares an asynchronous refresh of the viewer's font cache, which can be forced.
 */
using System.Threading.Tasks;

namespace Ralmetra.Viewer.Font
{
    public interface IViewerFontCache
    {
        Task Refresh(bool force);
    }
}

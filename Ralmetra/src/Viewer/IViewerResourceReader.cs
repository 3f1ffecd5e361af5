/*
 * Declares reading a named resource file into a string.
 */
namespace Ralmetra.Viewer
{
    public interface IViewerResourceReader
    {
        string ReadResource(string resourceFileName);
    }
}

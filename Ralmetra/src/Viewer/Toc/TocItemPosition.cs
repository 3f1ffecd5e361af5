/*
 * Lists where a contents entry stands relative to the current one, or Default.
 */
namespace Ralmetra.Viewer.Toc
{
    public enum TocItemPosition
    {
        Default,
        BeforeCurrent,
        Current,
        AfterCurrent
    }
}

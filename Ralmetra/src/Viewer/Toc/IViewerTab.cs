namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// One tab of the reader's contents screen (contents, bookmarks, quotes).
    /// </summary>
    public interface IViewerTab
    {
    }
}

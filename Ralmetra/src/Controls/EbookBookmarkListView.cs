namespace Ralmetra.Controls;

/// <summary>
/// The e-book's bookmarks in the reader; a row swipes aside to its delete action.
/// </summary>
public class EbookBookmarkListView : SwappableViewerListView
{
}

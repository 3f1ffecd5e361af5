namespace Ralmetra.Controls;

/// <summary>
/// The reader's lists whose rows swipe aside to their delete action (bookmarks, quotes), styled
/// by the reader's mode.
/// </summary>
public class SwappableViewerListView : SwappableListView
{
}

namespace Ralmetra.Controls;

/// <summary>
/// The audiobook's bookmarks in the player; a row swipes aside to its delete action.
/// </summary>
public class AudioBookmarkListView : SwappableListView
{
}

using System;

namespace Ralmetra.Controls;

/// <summary>
/// The audiobook's bookmarks in the player; a row swipes aside to its delete action.
/// </summary>
public class AudioBookmarkListView : SwappableListView
{
    /// <summary>Asks the list to show its next page (a page key of an e-ink reader).</summary>
    public event EventHandler PageDownRequested;

    /// <summary>Asks the list to show its previous page.</summary>
    public event EventHandler PageUpRequested;
}

using System;

namespace Ralmetra.Controls;

/// <summary>
/// The audiobook's chapters in the player (rows drawn by the platform handler).
/// </summary>
public class AudioChapterListView : ViewerListView
{
    /// <summary>Asks the list to show its next page (a page key of an e-ink reader).</summary>
    public event EventHandler PageDownRequested;

    /// <summary>Asks the list to show its previous page.</summary>
    public event EventHandler PageUpRequested;
}

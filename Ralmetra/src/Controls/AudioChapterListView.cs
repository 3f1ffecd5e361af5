namespace Ralmetra.Controls;

/// <summary>
/// The audiobook's chapters in the player (rows drawn by the platform handler).
/// </summary>
public class AudioChapterListView : ViewerListView
{
}

/*
 * Three tabs of the audio contents screen; the view model holds the current one as a nullable
 * value.
 */
namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public enum AudioTocTab
    {
        Toc,
        Bookmarks,
        UpdateToLector
    }
}

/*
 * Declares whether an audio file is ready, and a backward or forward direction.
 */
namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public enum AudioFileChangeType
    {
        IsReady,
        NotReady
    }

    public enum ChangeDirection
    {
        Backward,
        Forward
    }
}

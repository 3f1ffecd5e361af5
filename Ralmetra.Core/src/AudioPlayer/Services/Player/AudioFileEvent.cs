using Ralmetra.Core.AudioPlayer.Model;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    /// <summary>A file of an audiobook became ready or not ready for playback; equal by value.</summary>
    public record AudioFileEvent(long AudioId, int FileIndex, AudioFileChangeType ChangeType);

    /// <summary>A request to move to the next or previous file of the list; equal by value.</summary>
    public record AudioFileRequest(int FileNumber, ChangeDirection Direction, bool UserRequest = false);

    /// <summary>The player was asked for a file that is not downloaded yet.</summary>
    public record AudioNotReadyNotification(IAudioFileModel RequestedFile, long AudioId, bool UserRequest);
}

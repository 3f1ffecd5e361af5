/*
 * An immutable pair of an audio file number and a position within that file.
 */
namespace Ralmetra.Core.AudioPlayer.Services.Player;

public struct PlayerPosition
{
    public PlayerPosition(int audioFileNumber, int positionInFile)
    {
        AudioFileNumber = audioFileNumber;
        PositionInFile = positionInFile;
    }

    public int AudioFileNumber { get; }

    public int PositionInFile { get; }
}

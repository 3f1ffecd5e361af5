/*
 * A target position given as an integer offset, stored unchecked.
 */
namespace Ralmetra.Viewer.TargetPosition;

public class FileOffsetPosition : EpubTargetPosition
{
    public FileOffsetPosition(int offset)
    {
        Offset = offset;
    }

    public int Offset { get; }
}

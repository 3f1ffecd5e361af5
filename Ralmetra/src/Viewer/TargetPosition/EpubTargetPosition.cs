/*
 * An empty abstract base shared by the viewer's target position kinds.
 */
namespace Ralmetra.Viewer.TargetPosition;

public abstract class EpubTargetPosition
{
}

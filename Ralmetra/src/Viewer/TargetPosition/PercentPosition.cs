/*
 * A target position holding a Percent value, stored exactly as given.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Viewer.TargetPosition;

public class PercentPosition : EpubTargetPosition
{
    public PercentPosition(Percent percent)
    {
        Percent = percent;
    }

    public Percent Percent { get; }
}

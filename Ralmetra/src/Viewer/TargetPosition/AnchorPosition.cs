/*
 * A viewer target position that names an anchor; a null anchor throws.
 */
using System;

namespace Ralmetra.Viewer.TargetPosition;

public class AnchorPosition : EpubTargetPosition
{
    public AnchorPosition(string anchor)
    {
        Anchor = anchor ?? throw new ArgumentNullException(nameof(anchor));
    }

    public string Anchor { get; }
}

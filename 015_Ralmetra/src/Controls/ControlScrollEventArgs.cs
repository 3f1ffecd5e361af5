using System;

namespace Ralmetra.Controls;

/// <summary>
/// A scroll or touch move reported by platform code: how far it moved since the last report and where it is now.
/// </summary>
public class ControlScrollEventArgs : EventArgs
{
    public ControlScrollEventArgs(float delta, float currentY)
    {
        Delta = delta;
        CurrentY = currentY;
    }

    public float Delta { get; }

    public float CurrentY { get; }
}

using System;

namespace Ralmetra.Controls;

/// <summary>
/// A scroll or touch move a platform reports: Delta moved since the last report, at CurrentY.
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

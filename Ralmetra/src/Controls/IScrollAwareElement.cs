/*
 * Element with scroll start, stop and move events, each paired with a Raise method; a move passes
 * a delta and the current Y.
 */
using System;

namespace Ralmetra.Controls;

public interface IScrollAwareElement
{
    event EventHandler OnScrollStart;
    event EventHandler OnScrollStop;
    event EventHandler<ControlScrollEventArgs> OnScrollMove;
    void RaiseOnScrollStart();
    void RaiseOnScrollStop();
    void RaiseOnScrollMove(float delta, float currentY);
}

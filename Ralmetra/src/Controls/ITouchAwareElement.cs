/*
 * Touch counterpart of IScrollAwareElement that reuses ControlScrollEventArgs; the end event is
 * OnTouchEnd, but its raiser is named RaiseOnTouchStop.
 */
using System;

namespace Ralmetra.Controls;

public interface ITouchAwareElement
{
    event EventHandler OnTouchStart;
    event EventHandler OnTouchEnd;
    event EventHandler<ControlScrollEventArgs> OnTouchMove;
    void RaiseOnTouchStart();
    void RaiseOnTouchStop();
    void RaiseOnTouchMove(float delta, float currentY);
}

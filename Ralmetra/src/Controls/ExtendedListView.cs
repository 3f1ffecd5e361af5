using System;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A list view that tells when its scrolling starts, moves and stops, as the platform reports it.
/// </summary>
public class ExtendedListView : ListView, IScrollAwareElement
{
    public ExtendedListView()
    {
    }

    public ExtendedListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
    {
    }

    public event EventHandler OnScrollStart;

    public event EventHandler OnScrollStop;

    public event EventHandler<ControlScrollEventArgs> OnScrollMove;

    public void RaiseOnScrollStart() => OnScrollStart?.Invoke(this, EventArgs.Empty);

    public void RaiseOnScrollStop() => OnScrollStop?.Invoke(this, EventArgs.Empty);

    public void RaiseOnScrollMove(float delta, float currentY) => OnScrollMove?.Invoke(this, new ControlScrollEventArgs(delta, currentY));
}

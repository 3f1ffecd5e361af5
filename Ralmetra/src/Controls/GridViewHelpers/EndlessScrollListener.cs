/*
 * Turns a list view's scroll callbacks into .NET events: every scroll reports the first visible
 * item and the visible count, and ReachedEnd fires once the first visible item is near the end of
 * the data.
 */
using Android.Widget;
using System;

namespace Ralmetra.Controls.GridViewHelpers
{
  class EndlessScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
  {
    #region EndlessScrollListener.ScrolledEventArgs

    public class ScrolledEventArgs : EventArgs
    {
      public int FirstVisibleItem { get; private set; }
      public int VisibleItemCount { get; private set; }

      public ScrolledEventArgs(int firstVisibleItem, int visibleItemCount)
      {
        FirstVisibleItem = firstVisibleItem;
        VisibleItemCount = visibleItemCount;
      }
    }

    #endregion

    public event EventHandler ReachedEnd;
    public event EventHandler<ScrolledEventArgs> Scrolled;
    public event EventHandler<ScrollState> StateChanged;

    public void OnScroll(AbsListView view, int firstVisibleItem,
        int visibleItemCount, int totalItemCount)
    {
      if (Scrolled != null)
        Scrolled(this, new ScrolledEventArgs(firstVisibleItem, visibleItemCount));

      // Fires on every scroll callback while the first visible item is within 12 of the total:
      // with 100 items, from item 88 onward. An empty list also fires, since 0 >= -12.
      if (firstVisibleItem >= totalItemCount - 12)
        if (ReachedEnd != null)
          ReachedEnd(this, new EventArgs());
    }

    public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
    {
      if (StateChanged != null)
        StateChanged(this, scrollState);
    }
  }
}

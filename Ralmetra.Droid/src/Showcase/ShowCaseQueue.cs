using System;
using System.Collections.Generic;

namespace Ralmetra.Droid.Showcase
{
    /// <summary>
    /// Shows hints one after another: the next when the one before has gone (or was not shown
    /// because it was shown once already). The callback runs for each hint as it is shown.
    /// </summary>
    public class ShowCaseQueue
    {
        private readonly Queue<ShowCaseView> _queue = new Queue<ShowCaseView>();
        private readonly Action<ShowCaseView> _onShow;

        public ShowCaseQueue(Action<ShowCaseView> onShow = null)
        {
            _onShow = onShow;
        }

        public ShowCaseQueue Add(ShowCaseView showCaseView)
        {
            _queue.Enqueue(showCaseView);
            return this;
        }

        public ShowCaseQueue AddRange(IEnumerable<ShowCaseView> showCaseViews)
        {
            foreach (var showCaseView in showCaseViews)
            {
                Add(showCaseView);
            }

            return this;
        }

        public void Show()
        {
            if (_queue.Count == 0)
            {
                return;
            }

            var next = _queue.Dequeue();
            next.Dismissed += Show;
            if (next.Show())
            {
                _onShow?.Invoke(next);
            }
        }
    }
}

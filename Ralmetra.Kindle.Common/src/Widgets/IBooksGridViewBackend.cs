/*
 * Xwt backend contract for a books grid: callers set the book source and observe item clicks as a
 * stream of ints.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Kindle.Common.Models;
using Xwt.Backends;

namespace Ralmetra.Kindle.Common.Widgets
{
    public interface IBooksGridViewBackend : IWidgetBackend
    {
        void SetSource(IEnumerable<IReadOnlyBookViewModel> books);

        IObservable<int> ItemClickedStream { get; }
    }
}

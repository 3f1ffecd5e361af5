/*
 * Xwt backend contract that exposes a search entry's text changes as an observable stream of
 * strings.
 */
using System;
using Xwt.Backends;

namespace Ralmetra.Kindle.Common.Widgets
{
    public interface ISearchEntryBackend : IWidgetBackend
    {

        IObservable<string> TextChangedStream { get; }

    }
}

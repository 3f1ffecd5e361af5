/*
 * A widget whose work is done by a platform backend implementing ISearchEntryBackend. It exposes
 * only that backend's stream of text changes to subscribers.
 */
using System;
using Xwt;
using Xwt.Backends;

namespace Ralmetra.Kindle.Common.Widgets
{
    [BackendType(typeof(ISearchEntryBackend))]
    public class SearchEntry : Widget
    {
        public IObservable<string> TextChangedStream => Backend.TextChangedStream;

        ISearchEntryBackend Backend => (ISearchEntryBackend)BackendHost.Backend;

        protected override BackendHost CreateBackendHost()
        {
            return new WidgetBackendHost();
        }

        protected class WidgetBackendHost : WidgetBackendHost<SearchEntry, ISearchEntryBackend>
        {
        }
    }
}

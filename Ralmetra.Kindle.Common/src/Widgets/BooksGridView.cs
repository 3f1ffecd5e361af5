/*
 * A grid widget that hands all its work to a platform backend chosen through the BackendType
 * attribute: assigned books go to the backend, and item clicks come back as an observable stream
 * of ints.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Kindle.Common.Models;
using Xwt;
using Xwt.Backends;

namespace Ralmetra.Kindle.Common.Widgets
{
    [BackendType(typeof(IBooksGridViewBackend))]
    public class BooksGridView : Widget
    {
        #region API
        private IBooksGridViewBackend Backend => (IBooksGridViewBackend)BackendHost.Backend;

        public IEnumerable<IReadOnlyBookViewModel> DataSource
        {
            // Write-only: each assignment calls the backend's SetSource.
            set => Backend.SetSource(value);
        }

        public IObservable<int> ItemClickedStream => Backend.ItemClickedStream;
        #endregion

        protected override BackendHost CreateBackendHost() => new WidgetBackendHost();

        protected class WidgetBackendHost : WidgetBackendHost<BooksGridView, IBooksGridViewBackend>
        {

        }
    }
}

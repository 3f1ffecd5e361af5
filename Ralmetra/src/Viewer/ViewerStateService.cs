using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Events;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// Follows the reader's open and close events (after Init) to tell which ebook is open now.
    /// </summary>
    public class ViewerStateService : IViewerStateService
    {
        private IDisposable _subscription;

        public Option<Guid> CurrentEbookId { get; private set; }

        public void Init()
        {
            _subscription ??= EventsHub.EventsStream<DomainEvents.CurrentOpenEpubChanged>()
                .Subscribe(e => CurrentEbookId = e.LocalId);
        }
    }
}

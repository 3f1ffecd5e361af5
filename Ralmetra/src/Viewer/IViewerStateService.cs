/*
 * Declares a service with an Init step that exposes the optional id of the current ebook.
 */
using System;
using Optional;

namespace Ralmetra.Viewer
{
    public interface IViewerStateService
    {
        void Init();
        Option<Guid> CurrentEbookId { get; }
    }
}
